/*
 * Declares two asynchronous Equipment lookups, each returning a Task: the whole list, or one item
 * by integer id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ElnoLix.DL.Entities;
namespace ElnoLix.BL.Managers.Contracts
{
    public interface IEquipmentManager
    {
        Task<List<Equipment>> GetEquipments();

        Task<Equipment> GetEquipmentById(int id);
    }
}
