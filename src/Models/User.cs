/*
 * Account row of the Users table in the separate user database; UserKey and LastKeyValidationDate
 * stay null until set.
 */
using System;

namespace EllaDex.Models
{
    public class User
    {
        public int Id { get; set; }
        public string Login { get; set; } = string.Empty;
        public string PasswordHash { get; set; } = string.Empty;
        public string? UserKey { get; set; }
        public bool IsKeyValidated { get; set; }
        public DateTime? LastKeyValidationDate { get; set; }
    }
}
