/*
 * Reads and updates the single barcode placement row. GetBarcodeConfiguration maps the first row
 * of the table to a model. Edit maps the incoming model back to an entity, copies its position and
 * size onto the stored row with the same Id, and then saves.
 */
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using System.Linq;

namespace ElnoLix.BL.Managers
{
    public class BarcodeConfigurationManager : BaseManager
    {
        NLogLogger logger;
        public BarcodeConfigurationManager()
        {
            logger = new NLogLogger("Barcodeconfiglog");
        }

       public BarcodeConfigurationModel GetBarcodeConfiguration()
        {
            var barcodeConfiguration = DbContext.BarcodeConfigurations.FirstOrDefault();
            return Mapper.GetMappedObject<BarcodeConfiguration, BarcodeConfigurationModel>(barcodeConfiguration);
        }

        public void Edit(BarcodeConfigurationModel model)
        {
       
                BarcodeConfiguration barcodeConfig = Mapper.GetMappedObject<BarcodeConfigurationModel, BarcodeConfiguration>(model);
                // Only the four placement values are copied, so other fields of the model never
                // reach the database. If no row has the model's Id, nothing is changed, and
                // SaveChanges only writes whatever else this context already tracks.
                var modelToEdit = DbContext.BarcodeConfigurations.FirstOrDefault(x => x.Id == model.Id);
                if (modelToEdit != null)
                {
                    modelToEdit.BarcodeHeight = barcodeConfig.BarcodeHeight;
                    modelToEdit.BarcodeWidth = barcodeConfig.BarcodeWidth;
                    modelToEdit.BarcodeX = barcodeConfig.BarcodeX;
                    modelToEdit.BarcodeY = barcodeConfig.BarcodeY;
                }
                DbContext.SaveChanges();
           
        }
    }
}
