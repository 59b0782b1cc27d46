namespace Ralronix.CLR.Controller
{
    /// <summary>
    /// Property-grid converter for the true/false parameters of actions and scan lines; it shows
    /// and parses them as the framework's boolean converter does.
    /// </summary>
    public class BooleanConverter : System.ComponentModel.BooleanConverter
    {
    }
}
