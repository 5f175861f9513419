namespace Solvario.Fivem.Common.Models
{
    public struct CharacterNames
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public int DeptType { get; set; }

        public bool IsFirstResponder
        {
            get
            {
                if(DeptType >= 1 && DeptType <= 3)
                {
                    return true;
                }
                return false;
            }
        }

        public string FullName
        {
            get
            {
                return $"{FirstName} {LastName}";
            }
        }
    }
}
