namespace Solvario.Fivem.Common.Models
{
    public struct CharacterNames
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int DeptType { get; set; }

        public bool IsFirstResponder => DeptType >= 1 && DeptType <= 3;

        public string FullName => $"{FirstName} {LastName}";
    }
}
