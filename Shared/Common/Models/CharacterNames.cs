/*
 * Holds a character's names and department type, and derives a full name and a first responder
 * flag.
 */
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
                // For example, DeptType 2 gives true, while 0 or 4 gives false.
                return DeptType >= 1 && DeptType <= 3;
            }
        }

        public string FullName
        {
            get
            {
                return FirstName + " " + LastName;
            }
        }
    }
}
