/*
 * Generates a random fictional identity: a first name picked from a male or female list, a last
 * name, a date of birth, a height and a weight, all returned as display-ready strings. Every draw,
 * whether from the constructor or the public static helpers, comes from one static Random shared
 * by all instances. The constructor calls the helpers in a fixed order and derives the full name
 * from the first and last names it already drew. Callers can also use the static helpers on their
 * own to get a single field without building a Persona.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Solvario.Fivem.Common
{
	/// <summary>
	/// Holds one generated identity. Its properties have private setters and in the shown code are
	/// assigned only in the constructor, so their values stay fixed once the object is built.
	/// </summary>
	public class Persona
	{
		/// <summary>
		/// Built from FirstName and LastName with a single space, so it always matches those two
		/// properties.
		/// </summary>
		public string FullName { get; private set; }
		public string FirstName { get; private set; }
		public string LastName { get; private set; }
		public bool Male { get; private set; }
		/// <summary>
		/// Stored as a formatted "MM/DD/YYYY" string, not a DateTime.
		/// </summary>
		public string DateOfBirth { get; private set; }
		/// <summary>
		/// Stored as text such as 5' 07", not as a number.
		/// </summary>
		public string Height { get; private set; }
		/// <summary>
		/// Stored as text with a "lbs" suffix, such as "172lbs".
		/// </summary>
		public string Weight { get; private set; }

		/// <summary>
		/// One generator shared by every instance and every static helper, so each call advances
		/// the same sequence.
		/// </summary>
		private static Random _rnd = new Random();
		/// <summary>
		/// Each pick has equal odds per entry, so a name listed twice, such as "George" or "Colin",
		/// comes up twice as often as the others.
		/// </summary>
		private static List<string> _firstNameMaleList = new List<string>() { "Tod", "Todd", "Bud", "Colin", "Nova", "Boyd", "Vivienne", "John", "Donald", "Mike", "Sally", "George", "Sam", "Reuben", "Wade", "Arthur", "Raiden", "Camren", "Trystan", "Hugo", "Samir", "Ayaan", "Curtis", "Philip", "Elijah", "Jeffrey", "Frank", "Cedric", "Payton", "Ross", "Marshall", "Antwan", "Jamison", "Samuel", "Abram", "Camron", "Luis", "Morgan", "Ronin", "Marcus", "Niko", "Armani", "Jeramiah", "Justin", "Uriel", "Jessie", "Alexzander", "Tony", "Remington", "George", "London", "Brent", "Lewis", "Edward", "Davon", "Rigoberto", "Denzel", "Jamal", "Demarion", "Reilly", "Atticus", "Micheal", "Clay", "Soren", "Isiah", "Harry", "Aryan", "Asa", "Glenn", "Kasen", "Marvin", "Jeremy", "Yusuf", "Luciano", "Sheldon", "Marc", "Brody", "Coleman", "Damari", "Darien", "Layton", "Rafael", "Gregory", "Luka", "Keagan", "Zack", "Jan", "Layne", "Keegan", "Augustus", "Clinton", "Jair", "Jairo", "Chaim", "Landyn", "Louis", "Kolby", "Maximus", "Hector", "Javier", "Jorge", "Finn", "Demetrius", "Terrence", "Davion", "Jordon", "Cael", "Bradley", "Jayvon", "Marlon", "Axel", "Santiago", "Kade", "Jeffery", "Milo", "Alijah", "Addison", "Jasper", "Winston", "Kolton", "Brady", "Bailey", "Damion", "Rocco", "Isaiah", "Nathanial", "Hunter", "Cory", "Maurice", "Jean", "Brogan", "Benjamin", "Raul", "Moses", "Kaden", "Blaze", "Trevin", "Gunner", "Lamont", "Jared", "Ben", "Abel", "Dax", "Tripp", "Isaias", "Joel", "Deon", "Oswaldo", "Zain", "Korbin", "Aaron", "Allan", "Chad", "Tucker", "Mario", "Isai", "Conor", "Leonard", "Owen", "Cyrus", "Deegan", "Jaron", "Pablo", "Christopher", "Javion", "Leonardo", "Gordon", "Orlando", "William", "Gavin", "Rishi", "Arnav", "Jermaine", "Bo", "Tommy", "Issac", "Judah", "Lincoln", "Paxton", "Collin", "Gerald", "King", "Oscar", "Aron", "Blake", "Victor", "Adriel", "Jovanny", "Camden", "Frederick", "Koen", "Kaleb", "Nikhil", "Colby", "Emery", "Easton", "Zion", "Callum", "Greyson", "Ezequiel", "Rashad", "Pranav", "Alex", "Jonathon", "Urijah", "Cristofer", "Case", "Jaden", "Desmond", "Colin", "Weston", "Camryn", "Jayvion", "Tom", "Jake", "Mason", "Owen", "Ray", "Callum", "Scott", "Jordan", "Bay", "Jeff", "Paul", "Adam", "Jimmy", "Garry", "Bobby", "Arnold", "Dick" };

		/// <summary>
		/// GetFirstName draws from this list when isMale is false. Repeated entries such as "Laci",
		/// "June" and "Amy" are drawn more often.
		/// </summary>
		private static List<string> _firstNameFemaleList = new List<string>() {
			"Maia", "Ebonie", "Anne", "Elijah", "Kathryne", "Sheryl", "Tomika", "Stefanie", "Laci", "Josefina", "Clara", "Amy", "Mary", "Emillia", "Emily", "June", "Garry", "Bob", "Jessy",
			"Bailey", "Hadley", "Kendall", "Laci", "Lizeth", "Ashlynn", "Lesly", "Lorelei", "Meredith", "Tanya", "Raina", "Cynthia", "Eileen", "Evie", "Lyla", "Sonia", "Angel", "Alexis", "Anabella", "Layla", "Claire", "Shania", "Aniya", "Frida", "Celeste", "Lindsey",
			"Samara", "Tamia", "Luz", "Lola", "Ryann", "Kenya", "Cassidy", "Clare", "Litzy", "Ashlyn", "Cheyenne", "Ava", "Maggie", "Kiera", "Rayne", "Janelle", "Reagan", "Martha", "Adeline", "Giovanna", "Elena", "June", "Annabella", "Abril", "Karlie", "Deja",
			"Belinda", "Heather", "Lea", "Myla", "Rhianna", "Amirah", "Selena", "Nina", "Amaris", "Serenity", "Riya", "Payton", "Cheyanne", "Sadie", "Dakota", "Alison", "Mikaela", "Jaelyn", "Evelyn", "Joanna", "Jaslene", "Zoie", "Paola", "Ali", "Marlee",
			"Charlee", "Alma", "Kamryn", "Avery", "Aisha", "Rachel", "Mckenzie", "Alissa", "Makenzie", "Brenna", "Virginia", "Rosemary", "Wendy", "Natasha", "Yamilet", "Michelle", "Maribel", "Elyse", "Julissa", "Lily", "Susan", "Hailey", "Liberty", "Tianna", "Bella",
			"Roselyn", "Naomi", "Kinsley", "Cameron", "Aracely", "Averi", "Eva", "Malia", "Sara", "Danica", "Morgan", "Shannon", "Raegan", "Lyric", "Johanna", "Melany", "Jaqueline", "Kennedi", "Amy", "Chanel", "Kaliyah", "Zoe", "Kaylyn", "Chaya", "Julie", "Alivia", "Karissa", "Eliza",
			"Kiana", "Thalia", "Sarahi", "Samantha", "Noelle", "Vivian", "Desirae", "Dayanara", "Aryanna", "Teresa", "Jordan", "Camryn", "Ariella", "Chana", "Sidney", "Hana", "Princess", "Kayley", "Jaida", "April", "Genevieve", "Kathryn", "Violet", "Marlie", "Iliana", "Kallie",
			"Isla", "Cecilia", "Stacy", "Phoenix", "Eliana", "Mylie", "Amani", "Sanaa", "Giuliana", "Maleah", "Amanda", "Norah", "Gwendolyn", "Bailee", "Brooklyn", "Leia", "Amari", "Margaret", "Kaia", "Breanna", "Rose", "Leslie", "Aylin", "Celia", "Alia", "Kasey", "Azul",
			"Halle", "Tara", "Miracle", "Shirley", "Katrina", "Shiloh", "Catherine", "Addison", "Bay", "Laurel", "Jaylah", "Heidy", "Anabel", "Madalyn", "Shelby", "Saige", "Carleigh", "Kaelyn", "Mommy", "Kitchen", "Woman", "Emma" };

		/// <summary>
		/// Shared by both sexes. Repeated entries such as "Wiley" or "Hester" are drawn more often.
		/// </summary>
		private static List<string> _lastNameList = new List<string> { "Hansen", "Malone", "Barnett", "Cooper", "Sosa", "Castaneda", "Quinn", "Stanton", "Orozco", "Salazar", "Gonzalez", "Hull", "Colon", "Vincent", "Poole", "Good", "Serrano", "Lozano", "Hancock", "Travis", "Ortega", "Mcguire", "Carney", "Velasquez", "Moore", "Rosales", "Cross", "Mullins", "Hahn", "Carlson", "Chase", "Glass", "Walter", "Holmes", "Rivera", "Medina", "Perez", "Carson", "King", "Lloyd", "Christian", "Franklin", "Bautista", "Ball", "Bowers", "Sampson", "Harmon", "Hutchinson", "Rogers", "Knight", "Sullivan", "Christensen", "Lindsey", "Cantrell", "Rush", "Reid", "Hawkins", "Ferrell", "Li", "Sheppard", "Clay", "Riley", "Blevins", "Forbes", "Raymond", "Hodge", "Austin", "Skinner", "Walsh", "Bridges", "Jacobson", "Wilson", "Pacheco", "Moss", "Randolph", "Hoffman", "Gilmore", "Bryan", "Deleon", "Oneal", "Church", "Curtis", "Santana", "Bruce", "Woods", "Klein", "Vaughan", "Solomon", "Maxwell", "Downs", "Strong", "Mcmahon", "Suarez", "Mccall", "Ewing", "Barron", "Zamora", "Webster", "Hinton", "Vargas", "Robbins", "Roman", "Reeves", "Douglas", "Reilly", "Blair", "Glover", "Arnold", "Tran", "Maynard", "Cuevas", "Todd", "Kramer", "Yoder", "Conway", "Owens", "Wu", "Fritz", "Hoover", "Vance", "Green", "Frederick", "Vega", "Osborn", "Buck", "Pratt", "Trujillo", "Cortez", "Mcclain", "Richmond", "Krueger", "Mayo", "Mahoney", "Hartman", "Bowman", "Arias", "Boyle", "Simmons", "Bush", "Davenport", "Roberts", "Ochoa", "Chang", "Luna", "Villegas", "Rios", "Dodson", "Johnston", "Shah", "Guerrero", "Stuart", "Rocha", "Landry", "Estes", "Fleming", "Davila", "Merritt", "Love", "Petersen", "Callahan", "Robertson", "Hood", "Frank", "Duke", "Lawson", "Stevens", "Whitney", "Benitez", "Payne", "Gibson", "Castillo", "Greer", "Henson", "Dougherty", "Nunez", "Wells", "Wallace", "Byrd", "Doyle", "Goodman", "Webb", "Ortiz", "Houston", "Sanchez", "Duarte", "Mccoy", "Lam", "Monroe", "Carroll", "Nash", "Parks", "Peters", "Sutton", "Atkins", "Bonilla", "Mcclure", "Leonard", "Murphy", "Davidson", "Harrington", "Whitehead", "Le", "Vazquez", "Tucker", "Gallagher", "Wiley", "Larson", "Mcconnell", "Chandler", "Pierce", "Salas", "Day", "Taylor", "Shields", "Mcdonald", "Fowler", "Neal", "Wall", "Murillo", "Hopkins", "Macdonald", "Banks", "Acevedo", "Bauer", "Weeks", "Summers", "Saunders", "Stevenson", "Newton", "Kent", "Sellers", "Barber", "Rubio", "Mejia", "Fischer", "Thomas", "Mccarty", "Carter", "Duran", "Short", "Watkins", "Meyers", "Kirby", "Velazquez", "Bright", "Rivas", "Mcneil", "Caldwell", "Santiago", "Zavala", "Perkins", "Khan", "Miller", "Ward", "Small", "Gilbert", "Nixon", "Cochran", "Blackburn", "Gates", "Stafford", "Stein", "Wilcox", "Morgan", "Lyons", "Lynn", "Cannon", "Yates", "Wise", "Olsen", "White", "Holt", "Riggs", "Bond", "Heath", "Schmitt", "Willis", "Turner", "Ibarra", "Burns", "Anthony", "Weber", "Daniels", "Higgins", "Mayer", "Burch", "Garner", "Trevino", "Avila", "Woodward", "Bray", "Fuentes", "Terrell", "Porter", "Mathis", "Garrison", "Stokes", "Marsh", "Bailey", "Allen", "Marshall", "Richard", "Huffman", "Roach", "Murray", "Preston", "Lucas", "Mccarthy", "Francis", "Esparza", "Powell", "Dunlap", "Norman", "Crosby", "Holland", "Brandt", "Finley", "Delacruz", "Romero", "Ayala", "Pollard", "Madden", "Irwin", "Armstrong", "Frye", "Mora", "Osborne", "Wood", "Gibbs", "Glenn", "Hunt", "Winters", "Bell", "Morris", "Key", "Wolf", "Garrett", "Rodriguez", "Pope", "Fisher", "Mcintyre", "Tyler", "Rodgers", "Hill", "Macias", "Brennan", "Hines", "Conley", "Jennings", "Ayers", "Hernandez", "Cole", "Beck", "Odonnell", "Zhang", "Hunter", "Waller", "Cowan", "Valentine", "Underwood", "Donaldson", "Bolton", "Steele", "Wheeler", "George", "Hester", "Richards", "Sandoval", "Grant", "Franco", "Everett", "Gay", "Knox", "Sexton", "Coleman", "Gregory", "Young", "Pineda", "Howard", "Combs", "Villa", "Padilla", "Huerta", "Hughes", "Werner", "Kim", "Barajas", "Pearson", "Chan", "Robles", "Carey", "Joseph", "Patrick", "Lewis", "Cantu", "Donovan", "Rose", "Harvey", "Strickland", "Hammond", "Fox", "Wiley", "Terry", "Mendoza", "Maldonado", "Garrison", "Waters", "Weber", "Pena", "Macdonald", "Allison", "Thompson", "Ramsey", "Mosley", "Hester", "Bowman", "Blake", "Caldwell", "Villegas", "Case", "Moran", "Welch", "Ortiz", "Pham", "Mcclure", "Reid", "Orr", "Poole", "Rivera", "King", "Powell", "Burns", "Salas", "Velazquez", "Huang", "Collins", "Pollard", "Alvarado", "Campbell", "Merritt", "May", "Ford", "Wilkins", "Durham", "Olsen", "Barnett", "Mahoney", "Norman", "Nash", "Davis", "Morton", "Woodman", "Markozov", "Thomas", "Hughes", "Cena", "Gobbler" };


		/// <summary>
		/// Fills every property from fresh random draws. The same isMale value decides both the
		/// first-name list and the weight range.
		/// </summary>
		public Persona(bool isMale)
		{
			Male = isMale;

			FirstName = GetFirstName(isMale);

			LastName = GetLastName();

			// Joins the names drawn just above rather than calling GetFullName, which would draw a
			// new, unrelated pair.
			FullName = FirstName + " " + LastName;

			DateOfBirth = GetDateOfBirth();

			Height = GetHeight();

			Weight = GetWeight(isMale);
		}

		/// <summary>
		/// Picks uniformly from the male list when isMale is true, otherwise from the female list.
		/// </summary>
		public static string GetFirstName(bool isMale)
		{
			// Random.Next excludes its upper bound, so the index runs from 0 to Count - 1. If a
			// list were empty, Next(0, 0) would return 0 and the indexer would throw.
			return (isMale == true) ? _firstNameMaleList[_rnd.Next(0, _firstNameMaleList.Count)] : _firstNameFemaleList[_rnd.Next(0, _firstNameFemaleList.Count)];
		}

		/// <summary>
		/// Returns one uniformly chosen entry from the last-name list, using the same
		/// exclusive-upper-bound indexing as GetFirstName.
		/// </summary>
		public static string GetLastName()
		{
			return _lastNameList[_rnd.Next(0, _lastNameList.Count)];
		}

		/// <summary>
		/// Makes two independent draws, so its result is not tied to any Persona instance.
		/// </summary>
		public static string GetFullName(bool isMale)
		{
			return GetFirstName(isMale) + " " + GetLastName();
		}

		/// <summary>
		/// Builds a random date string whose day and month values always form a valid calendar
		/// date.
		/// </summary>
		public static string GetDateOfBirth()
		{
			// Month is 1 to 12, because the upper bound 13 is excluded.
			int m = _rnd.Next(01, 13);
			// Day is capped at 28 because every month has at least 28 days, so no impossible date
			// such as 02/30 can be produced.
			int d = _rnd.Next(01, 29);
			// Year runs from 1960 to 2000 inclusive.
			int y = _rnd.Next(1960, 2001);

			// D2 pads the month and day with a leading zero. For example, m=3, d=7 and y=1985 give
			// "03/07/1985".
			return string.Format("{0:D2}/{1:D2}/{2:D4}", m, d, y);
		}

		/// <summary>
		/// Height is always five feet plus a random number of inches.
		/// </summary>
		public static string GetHeight()
		{
			// Inches run from 1 to 11, so 5' 00" is never produced.
			int i = _rnd.Next(1, 12);

			// The inches are zero-padded. For example, i=7 gives 5' 07".
			return string.Format("5' {0:D2}\"", i);
		}

		/// <summary>
		/// Only the constructor calls this among the shown code, because it is private.
		/// </summary>
		private static string GetWeight(bool isMale)
		{
			// Males get 155 to 199 and females get 110 to 179, since each upper bound is excluded.
			// For example, a male draw of 172 gives "172lbs".
			return string.Format("{0}lbs", (isMale) ? _rnd.Next(155, 200) : _rnd.Next(110, 180));
		}
	}
}
