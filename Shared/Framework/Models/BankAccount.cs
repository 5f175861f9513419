/*
 * Holds one bank account's name, type and balance for the character given by CharacterId, and
 * DeletedAt stays null until a deletion time is set.
 */
using Solvario.Fivem.Framework.Models;
using System;

namespace Solvario.Fivem.Framework.Models
{
    public class BankAccount
    {
        public int BankAccountId { get; set; }
        public string BankAccountName { get; set; }

        public string BankAccountType { get; set; }

        public double Balance { get; set; }

        public DateTime? DeletedAt { get; set; }

        public int CharacterId { get; set; }
    }
}
