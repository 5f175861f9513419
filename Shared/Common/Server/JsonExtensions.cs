namespace Solvario.Fivem.Common.Server
{
    /// <summary>
    /// The extension forms of Json.Parse and Json.Stringify.
    /// </summary>
    public static class JsonExtensions
    {
        public static T Parse<T>(this string json) where T : class
        {
            return Json.Parse<T>(json);
        }

        public static string Stringify(this object value)
        {
            return Json.Stringify(value);
        }
    }
}
