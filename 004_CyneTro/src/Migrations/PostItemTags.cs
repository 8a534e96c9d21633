/*
 * Adds a nullable Tag string column of up to 4000 characters to the Workflows table; Down drops it
 * again, discarding any stored tags.
 */
namespace CyneTro.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class PostItemTags : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Workflows", "Tag", c => c.String(nullable: true, maxLength: 4000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Workflows", "Tag");
        }
    }
}
