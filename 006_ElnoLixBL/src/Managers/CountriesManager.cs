/*
 * Creates, reads, updates and soft-deletes countries. Each read filters out rows flagged
 * IsDeleted, and every write stamps UpdatedDate in UTC.
 */
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ElnoLix.BL.Managers
{
    public class CountriesManager : BaseManager
    {
        NLogLogger nLogLogger;

        public CountriesManager()
        {
            nLogLogger = new NLogLogger(GetType().Name);
        }

        public IQueryable<CountryModel> GetCountries()
        {
            var resultList = new List<CountryModel>();
            // Every non-deleted country is loaded and mapped in memory. The returned IQueryable
            // wraps that list, so later query operators run in memory and not against the
            // database.
            var results = DbContext.Countries.Where(d => d.IsDeleted == false);
            foreach (var result in results)
            {
                var model = Mapper.GetMappedObject<Country, CountryModel>(result);
                resultList.Add(model);
            }
            var query = resultList.AsQueryable();
            return query;
        }

        public CountryModel GetCountryModelById(int countryId)
        {
            var result = DbContext.Countries.FirstOrDefault(c => c.Id == countryId && c.IsDeleted == false);
            var model = Mapper.GetMappedObject<Country, CountryModel>(result);
            return model;
        }

        private Country GetCountryById(int countryId)
        {
            var result = DbContext.Countries.FirstOrDefault(c => c.Id == countryId && c.IsDeleted == false);
            return result;
        }

        public void UpdateCountry(CountryModel model)
        {
            // Deleted countries are not found here, so updating one does nothing.
            var result = GetCountryById(model.Id);

            if (result != null)
            {
                // Only Name, Code and Class are copied from the model.
                result.Name = model.Name;
                result.Code = model.Code;
                result.Class = model.Class;
                result.UpdatedDate = DateTime.UtcNow;
                DbContext.SaveChanges();
            }
        }

        public void CreateCountry(CountryModel model)
        {
            // Creation is skipped without notice when a non-deleted country already has the same
            // name. Deleted countries with that name don't block it.
            bool canCreate = !DbContext.Countries.Any(c => c.Name == model.Name && c.IsDeleted == false);
            if (canCreate)
            {
                var country = Mapper.GetMappedObject<CountryModel, Country>(model);
                country.UpdatedDate = DateTime.UtcNow;
                DbContext.Countries.Add(country);
                DbContext.SaveChanges();
            }
        }

        public void DeleteCountry(int countryId, string removedByUser)
        {
            var result = GetCountryById(countryId);
            if (result != null)
            {
                // The row is kept and only flagged, so later lookups through these methods skip
                // it.
                result.IsDeleted = true;
                result.UpdatedDate = DateTime.UtcNow;
                DbContext.SaveChanges();
            }
        }
    }
}
