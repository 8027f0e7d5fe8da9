namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Question with three read/write locator strings.
    /// </summary>
    public interface IProcessQuestion
    {
        string Locator { get; set; }
        string InlineLocator { get; set; }
        string NavigationLocator { get; set; }
    }
}
