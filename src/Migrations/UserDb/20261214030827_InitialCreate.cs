/*
 * Creates the Users table of the separate user database, holding logins, password hashes and key
 * validation state; Down drops it. Id is an autoincrement integer, Login and PasswordHash are
 * required, and UserKey and its last validation date may be null until a key is recorded.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace EllaDex.Migrations.UserDb
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // IsKeyValidated is a bool stored as a NOT NULL SQLite INTEGER, 0 or 1, so every row
            // states it; the C# default false fills it for a new user.
            migrationBuilder.CreateTable(
                name: "Users",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Login = table.Column<string>(type: "TEXT", nullable: false),
                    PasswordHash = table.Column<string>(type: "TEXT", nullable: false),
                    UserKey = table.Column<string>(type: "TEXT", nullable: true),
                    IsKeyValidated = table.Column<bool>(type: "INTEGER", nullable: false),
                    LastKeyValidationDate = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Users", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Users");
        }
    }
}
