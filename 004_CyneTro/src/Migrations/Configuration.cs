namespace CyneTro.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    using CyneTro.Models;

    internal sealed class Configuration : DbMigrationsConfiguration<CyneTro.Models.BoxContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            // Schema changes are applied automatically at startup, and because data loss is
            // allowed, removing or retyping a model property can drop its column and the stored
            // values.
            AutomaticMigrationDataLossAllowed = true;
        }

        protected override void Seed(CyneTro.Models.BoxContext context)
        {
            //  This method will be called after migrating to the latest version.
        }
    }
}
