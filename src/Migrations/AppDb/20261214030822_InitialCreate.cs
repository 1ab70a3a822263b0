/*
 * Creates the schema of one user's own database: clients, the product and service catalogue,
 * quotes, invoices with their lines, and received invoices. Up creates each table that others
 * point to before the tables holding foreign keys to it, then adds one index per foreign key
 * column. Down drops the tables holding foreign keys before the tables they reference. Quotes and
 * invoices each reference one client, and each invoice line references one invoice and one
 * catalogue entry, all with cascade delete.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace EllaDex.Migrations.AppDb
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Clients gets an integer key that SQLite assigns with AUTOINCREMENT, so an id freed
            // by a deletion is not handed out again; only Nom is NOT NULL, and every column from
            // Email to TVA may be null.
            migrationBuilder.CreateTable(
                name: "Clients",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Nom = table.Column<string>(type: "TEXT", nullable: false),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    Telephone = table.Column<string>(type: "TEXT", nullable: true),
                    Adresse = table.Column<string>(type: "TEXT", nullable: true),
                    Ville = table.Column<string>(type: "TEXT", nullable: true),
                    CodePostal = table.Column<string>(type: "TEXT", nullable: true),
                    Pays = table.Column<string>(type: "TEXT", nullable: true),
                    SirenSiret = table.Column<string>(type: "TEXT", nullable: true),
                    TVA = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Clients", x => x.Id);
                });

            // FacturesRecues has no foreign key and a Guid key stored as TEXT; with no
            // autoincrement, the id comes from EF Core, which generates Guid keys on insert.
            // MontantTTC is a decimal kept as TEXT, the SQLite provider's mapping for decimal, so
            // its exact digits survive the round trip; Date is TEXT as well.
            migrationBuilder.CreateTable(
                name: "FacturesRecues",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    MontantTTC = table.Column<decimal>(type: "TEXT", nullable: false),
                    Date = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Reference = table.Column<string>(type: "TEXT", nullable: false),
                    CheminFichier = table.Column<string>(type: "TEXT", nullable: false),
                    NomFichier = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FacturesRecues", x => x.Id);
                });

            // ProduitsServices keeps TauxTVA, PrixUnitaireHT and PrixTTC as nullable text,
            // matching the string properties of ProduitService; Stock is the only nullable integer
            // and Type is required.
            migrationBuilder.CreateTable(
                name: "ProduitsServices",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Nom = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    CodeArticle = table.Column<string>(type: "TEXT", nullable: true),
                    Type = table.Column<string>(type: "TEXT", nullable: false),
                    TauxTVA = table.Column<string>(type: "TEXT", nullable: true),
                    PrixUnitaireHT = table.Column<string>(type: "TEXT", nullable: true),
                    PrixTTC = table.Column<string>(type: "TEXT", nullable: true),
                    Stock = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProduitsServices", x => x.Id);
                });

            // Devis comes after Clients because its ClientId foreign key needs that table;
            // ClientId is NOT NULL, so every quote belongs to exactly one client.
            migrationBuilder.CreateTable(
                name: "Devis",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    NumeroDevis = table.Column<string>(type: "TEXT", nullable: false),
                    DateDevis = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ClientId = table.Column<int>(type: "INTEGER", nullable: false),
                    TotalTTC = table.Column<decimal>(type: "TEXT", nullable: false),
                    Statut = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Devis", x => x.Id);
                    // Cascade: deleting a client also deletes all of its quotes.
                    table.ForeignKey(
                        name: "FK_Devis_Clients_ClientId",
                        column: x => x.ClientId,
                        principalTable: "Clients",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Factures keeps its own TotalHT and TotalTTC columns beside its lines and depends on
            // Clients with the same cascade as Devis.
            migrationBuilder.CreateTable(
                name: "Factures",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    NumeroFacture = table.Column<string>(type: "TEXT", nullable: false),
                    DateFacture = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ClientId = table.Column<int>(type: "INTEGER", nullable: false),
                    TotalHT = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalTTC = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Factures", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Factures_Clients_ClientId",
                        column: x => x.ClientId,
                        principalTable: "Clients",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // LigneFacture takes the entity class name because AppDbContext has no DbSet for it;
            // its rows are reached through Facture.Lignes. It must follow both Factures and
            // ProduitsServices, the two tables it references.
            migrationBuilder.CreateTable(
                name: "LigneFacture",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    FactureId = table.Column<int>(type: "INTEGER", nullable: false),
                    ProduitServiceId = table.Column<int>(type: "INTEGER", nullable: false),
                    Quantite = table.Column<int>(type: "INTEGER", nullable: false),
                    PrixUnitaireFacture = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalLigneTTC = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LigneFacture", x => x.Id);
                    table.ForeignKey(
                        name: "FK_LigneFacture_Factures_FactureId",
                        column: x => x.FactureId,
                        principalTable: "Factures",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a catalogue entry also deletes every invoice line, on any invoice,
                    // that refers to it.
                    table.ForeignKey(
                        name: "FK_LigneFacture_ProduitsServices_ProduitServiceId",
                        column: x => x.ProduitServiceId,
                        principalTable: "ProduitsServices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // One index per foreign key column, so finding a client's quotes or invoices, an
            // invoice's lines, and the cascade deletes above use an index instead of scanning the
            // table.
            migrationBuilder.CreateIndex(
                name: "IX_Devis_ClientId",
                table: "Devis",
                column: "ClientId");

            migrationBuilder.CreateIndex(
                name: "IX_Factures_ClientId",
                table: "Factures",
                column: "ClientId");

            migrationBuilder.CreateIndex(
                name: "IX_LigneFacture_FactureId",
                table: "LigneFacture",
                column: "FactureId");

            migrationBuilder.CreateIndex(
                name: "IX_LigneFacture_ProduitServiceId",
                table: "LigneFacture",
                column: "ProduitServiceId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverse dependency order: Devis, LigneFacture and Factures go before Clients and
            // ProduitsServices, which they reference; FacturesRecues has no links, so its place
            // does not matter.
            migrationBuilder.DropTable(
                name: "Devis");

            migrationBuilder.DropTable(
                name: "FacturesRecues");

            migrationBuilder.DropTable(
                name: "LigneFacture");

            migrationBuilder.DropTable(
                name: "Factures");

            migrationBuilder.DropTable(
                name: "ProduitsServices");

            migrationBuilder.DropTable(
                name: "Clients");
        }
    }
}
