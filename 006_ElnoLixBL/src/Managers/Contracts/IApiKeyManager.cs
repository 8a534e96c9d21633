/*
 * Declares API key operations: create a key for an organization and user profile, delete, list or
 * look up keys by id or value.
 */
using System;
using System.Linq;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IApiKeyManager
    {
        ApiKeyModel CreateKey(int organizationId, Guid userProfileId);
        void DeleteKey(int apiKeyId);
        IQueryable<ApiKeyModel> GetAll();
        ApiKeyModel GetById(int keyId);
        /// <summary>
        /// Lookup by the key's value returns the ApiKey data entity rather than an ApiKeyModel.
        /// </summary>
        ApiKey GetKeyByValue(string keyValue);
    }
}
