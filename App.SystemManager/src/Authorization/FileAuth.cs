/*
 * Holds the administrators in one in-memory list that is read from the JSON file once, at
 * construction. Every change rewrites the whole file, and one lock guards both the list and the
 * writes. Lookups return the stored Administrator objects themselves, so edits a caller makes to
 * them change the list and are persisted by the next Save. Sign-in uses the same string lookup as
 * GetAdmin, then checks the enabled flag and the hash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.SystemManager.Controllers;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using ProtectorNet.Config.Abstract;

namespace App.SystemManager.Authorization
{
    /// <summary>
    /// Keeps the System Manager's administrators in a JSON file, by default Administrators.json in
    /// the System Manager's config folder (Administrators:File names another). When the file does
    /// not exist yet, the first administrator is the system administrator named by
    /// Administrators:InitialUsername and InitialPassword. Passwords are kept as PasswordHasher
    /// hashes; a disabled administrator cannot sign in.
    /// </summary>
    public class FileAuth : IAuth
    {
        private readonly object _lock = new object();
        private readonly string _file;
        private readonly PasswordHasher<Administrator> _hasher = new PasswordHasher<Administrator>();
        private List<Administrator> _admins;

        public FileAuth(IPathLocator pathLocator, IConfiguration configuration)
        {
            _file = configuration["Administrators:File"] ?? Path.Combine(pathLocator.SysManagerConfigPath, "Administrators.json");

            if (File.Exists(_file))
            {
                // A file that holds JSON null gives an empty list, not a null one.
                _admins = JsonConvert.DeserializeObject<List<Administrator>>(File.ReadAllText(_file)) ?? new List<Administrator>();
            }
            else
            {
                _admins = new List<Administrator>();
                var username = configuration["Administrators:InitialUsername"];
                var password = configuration["Administrators:InitialPassword"];
                // If either setting is missing or empty, no administrator is created and nothing
                // is written, so the file stays absent and this branch runs again at the next
                // start.
                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                    Add(new Administrator { Id = Guid.NewGuid(), Username = username, Enabled = true, SystemAdmin = true }, password);
            }
        }

        public IEnumerable<Administrator> List()
        {
            // Returns a copy of the list so callers can enumerate it while others add or remove,
            // but the entries are still shared.
            lock (_lock)
                return _admins.ToList();
        }

        public Administrator GetAdmin(Guid id)
        {
            lock (_lock)
                return _admins.FirstOrDefault(e => e.Id == id);
        }

        public Administrator GetAdmin(string idOrUsername)
        {
            // A string that parses as a Guid is tried as an id first; if no administrator has that
            // id, it is matched as a username without regard to case, so "ADMIN" finds "admin".
            if (Guid.TryParse(idOrUsername, out var id) && GetAdmin(id) is Administrator byId)
                return byId;

            lock (_lock)
                return _admins.FirstOrDefault(e => string.Equals(e.Username, idOrUsername, StringComparison.OrdinalIgnoreCase));
        }

        public bool Authenticate(string username, string password)
        {
            var admin = GetAdmin(username);
            // Because the lookup also accepts ids, an administrator's id string works as the
            // username here.
            return admin != null && admin.Enabled && PasswordMatches(admin, password);
        }

        public void ChangePassword(Administrator admin, string currentPassword, string newPassword)
        {
            if (!PasswordMatches(admin, currentPassword))
                throw new ArgumentException("The current password is not correct.", nameof(currentPassword));

            lock (_lock)
            {
                admin.PasswordHash = _hasher.HashPassword(admin, newPassword);
                Save();
            }
        }

        public bool Add(Administrator admin, string password)
        {
            lock (_lock)
            {
                // Usernames are unique without regard to case. Adding "Admin" when "admin" exists
                // returns false before any hash is set.
                if (_admins.Any(e => string.Equals(e.Username, admin.Username, StringComparison.OrdinalIgnoreCase)))
                    return false;

                admin.PasswordHash = _hasher.HashPassword(admin, password);
                _admins.Add(admin);
                Save();
                return true;
            }
        }

        /// <summary>
        /// False when the administrator is unknown or the new username belongs to another one. The
        /// password changes only when the update gives one.
        /// </summary>
        public bool Update(Guid id, UpdateAdministrator update)
        {
            lock (_lock)
            {
                var admin = _admins.FirstOrDefault(e => e.Id == id);
                // The uniqueness check skips the administrator being updated, so renaming "bob" to
                // "Bob" succeeds.
                if (admin == null || _admins.Any(e => e.Id != id && string.Equals(e.Username, update.Username, StringComparison.OrdinalIgnoreCase)))
                    return false;

                admin.Username = update.Username;
                admin.Enabled = update.Enabled;
                admin.SystemAdmin = update.SystemAdmin;
                admin.Language = update.Language;
                if (!string.IsNullOrEmpty(update.Password))
                    admin.PasswordHash = _hasher.HashPassword(admin, update.Password);
                Save();
                return true;
            }
        }

        public void Remove(Administrator admin)
        {
            lock (_lock)
            {
                // Matches by Id, so any object with the same Id removes the entry. An unknown Id
                // still rewrites the file unchanged.
                _admins.RemoveAll(e => e.Id == admin.Id);
                Save();
            }
        }

        private bool PasswordMatches(Administrator admin, string password) =>
            password != null && admin.PasswordHash != null &&
            _hasher.VerifyHashedPassword(admin, admin.PasswordHash, password) != PasswordVerificationResult.Failed;

        private void Save()
        {
            // The full path is resolved first so that a bare file name still yields a directory to
            // create.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_file)));
            File.WriteAllText(_file, JsonConvert.SerializeObject(_admins, Formatting.Indented));
        }
    }
}
