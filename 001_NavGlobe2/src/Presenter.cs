namespace NavGlobe2
{
    /// <summary>
    /// Base of the presenters that draw parts of the globe, such as OutlinePresenter.
    /// </summary>
    public class Presenter
    {
    }
}
