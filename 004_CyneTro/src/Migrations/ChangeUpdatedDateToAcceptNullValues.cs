/*
 * Makes the UpdatedDate column nullable in the Configurations, Workflows and Profiles tables, and
 * Down restores the non-null constraint on them in reverse order.
 */
namespace CyneTro.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ChangeUpdatedDateToAcceptNullValues : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.Configurations", "UpdatedDate", c => c.DateTime());
            AlterColumn("dbo.Workflows", "UpdatedDate", c => c.DateTime());
            AlterColumn("dbo.Profiles", "UpdatedDate", c => c.DateTime());
        }
        
        public override void Down()
        {
            // Reverting needs every row in these tables to hold an UpdatedDate value, since the
            // column becomes non-nullable again.
            AlterColumn("dbo.Profiles", "UpdatedDate", c => c.DateTime(nullable: false));
            AlterColumn("dbo.Workflows", "UpdatedDate", c => c.DateTime(nullable: false));
            AlterColumn("dbo.Configurations", "UpdatedDate", c => c.DateTime(nullable: false));
        }
    }
}
