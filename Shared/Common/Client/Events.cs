namespace Solvario.Fivem.Common.Client
{
    public static class Events
    {
        /// <summary>
        /// The colour of a framework chat message: 1 grey, 2 green, 3 red.
        /// </summary>
        public enum FrameworkMessageType
        {
            Bank = 1,
            Salary = 2
        }

        /// <summary>
        /// Department types, as the int Department.Type holds them; 1 to 3 are first responders.
        /// </summary>
        public static class DepartmentType
        {
            public const int Civilian = 4;
        }
    }
}
