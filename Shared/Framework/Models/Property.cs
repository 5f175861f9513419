/*
 * Models properties that characters can own. A Property points to its PropertyAddress, a
 * PropertyType and a PropertyCoordinate, and an address can hold several properties.
 * CharacterProperty is the join between a character and a property, with its own created and
 * deleted times.
 */
using Solvario.Fivem.Framework.Models;
using System;
using System.Collections.Generic;

namespace Solvario.Fivem.Framework.Models
{
    /// <summary>
    /// Heading and the X, Y and Z floats describe one world position together with a facing.
    /// </summary>
    public class PropertyCoordinate
    {
        public int PropertyCoordinateId { get; set; }

        public string PropertyDescription { get; set; }

        public float Heading { get; set; }

        public float X { get; set; }

        public float Y { get; set; }

        public float Z { get; set; }    
    }

    public class PropertyAddress
    {
        public int AddressId { get; set; }

        public string AddressDescription { get; set; }

        public int CoordinateId { get; set; }

        /// <summary>
        /// This is the reverse side of Property.AddressId, listing every property stored at this
        /// address.
        /// </summary>
        public virtual ICollection<Property> Properties { get; set; }  
        
        public PropertyCoordinate Coordinate { get; set; }   
    }

    public class Property
    {
        public int PropertyId { get; set; }

        public string PropertyName { get; set; }

        public int AddressId { get; set; }  

        /// <summary>
        /// This is a separate key from AddressId, so a property's interior coordinate can differ
        /// from the coordinate of its address.
        /// </summary>
        public int InteriorCoordinateId { get; set; }

        public int PropertyTypeId { get; set; } 

        /// <summary>
        /// PropertyHasIPL and PropertyIPL are separate fields, and nothing here links them.
        /// </summary>
        public bool PropertyHasIPL { get; set; }

        public string PropertyIPL { get; set; }

        public double PropertyPrice { get; set; }
        public DateTime CreatedAt { get; set; } 

        public DateTime? DeletedAt { get; set; }


        public PropertyAddress Address { get; set; } 
        public PropertyCoordinate Coordinate { get; set; }      

        public PropertyType PropertyType { get; set; } 
    }

    /// <summary>
    /// A row's DeletedAt is null until a time is set, and CharacterId and PropertyId repeat the ids
    /// of the Character and Property references.
    /// </summary>
    public class CharacterProperty
    {
        public int CharacterPropertyId { get; set; }    

        public int PropertyId { get; set; }
        public int CharacterId { get; set; }

        public DateTime CreatedAt { get; set; } 

        public DateTime? DeletedAt { get; set; }  

        public Character Character { get; set; }
        public Property Property { get; set; }
    }

    public class PropertyType
    {
        public int PropertyTypeId { get; set; }

        public string PropertyTypeName { get; set; }    
    }
}
