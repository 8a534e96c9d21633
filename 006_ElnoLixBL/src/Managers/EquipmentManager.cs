/*
 * Reads Equipment rows asynchronously, either one by id or as a full list, and logs each list
 * request.
 */
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.DL.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data.Entity;
using System.Linq;

namespace ElnoLix.BL.Managers
{
    public class EquipmentManager : BaseManager, IEquipmentManager
    {
        private NLogLogger logger;

        public EquipmentManager()
        {
            logger = new NLogLogger("EquipmentManager");
        }

        public async Task<Equipment> GetEquipmentById(int id)
        {
            // Yields null when no row has that id.
            return await DbContext.Equipments.FirstOrDefaultAsync(x => x.Id == id);
        }

        public async Task<List<Equipment>> GetEquipments()
        {
            logger.LogInfo("GetEquipments");

            // Loads every Equipment row, with no filter or paging.
            return await DbContext.Equipments.ToListAsync();
        }
    }
}
