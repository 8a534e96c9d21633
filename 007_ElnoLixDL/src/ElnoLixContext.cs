using System.Data.Entity;
using ElnoLix.DL.Entities;

namespace ElnoLix.DL
{
    public class ElnoLixContext : System.Data.Entity.DbContext
    {
        public ElnoLixContext() : base("name=ElnoLixContext")
        {
        }

        public ElnoLixContext(string nameOrConnectionString) : base(nameOrConnectionString)
        {
        }

        //SETS
    }
}
