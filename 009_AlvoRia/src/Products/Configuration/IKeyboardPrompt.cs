namespace AlvoRia.Products.Configuration
{
    /// <summary>
    /// A parameter that is edited by typing; tells which keyboard the prompt shows.
    /// </summary>
    public interface IKeyboardPrompt
    {
        Acr.UserDialogs.InputType KeyboardPromptType { get; }
    }
}
