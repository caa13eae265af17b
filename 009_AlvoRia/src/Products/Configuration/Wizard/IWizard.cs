namespace AlvoRia.Products.Configuration.Wizard
{
    /// <summary>
    /// A configuration wizard: a chain of steps starting at Trunk.
    /// </summary>
    public interface IWizard
    {
        Step Trunk { get; }
        void Initialize();
    }
}
