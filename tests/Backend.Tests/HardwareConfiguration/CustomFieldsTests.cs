/*
 * Calls the custom fields controller directly on a ConfigDatabase, with no web host, each call
 * getting a new controller signed in as the seeded administrator. One drop-down field is added
 * with two options. A name differing from it only in case, and a drop-down with no options, are
 * both refused. The database is then checked to hold only the first field and its options.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices.CustomFieldsService;

namespace Backend.Tests.HardwareConfiguration
{
    /// <summary>
    /// The web server's custom field controller (/api/CustomFields) on a tenant database of its
    /// own: a drop-down field with its options, a repeated name and an option-less drop-down refused.
    /// </summary>
    public class CustomFieldsTests
    {
        /// <summary>
        /// Builds a new controller for each call, with its dependencies resolved from the test
        /// database's services, and signs its request in.
        /// </summary>
        private static CustomFieldsController Fields(ConfigDatabase db) => db.Signed(new CustomFieldsController(
            db.Get<IMultiTenantConfigurationManager>(), db.Get<ITenantDatabaseLocator>(), null!,
            db.Get<IAdminActivityFactory>(), db.Get<IPrivilegeCache>()));

        [Fact]
        public async Task ADropDownFieldIsAddedWithItsOptionsAndItsNameAndOptionsAreChecked()
        {
            await using var db = await ConfigDatabase.Create();

            var added = await Fields(db).AddCustomField(new AddCustomField { Name = "Department", Type = UserDescriptionType.Dropdown, Options = new() { "Sales", "Works" } });
            // The new field's id is read from the OK result's GenericAddResponse.
            var id = ((GenericAddResponse)Assert.IsType<OkObjectResult>(added.Result).Value!).Id;

            // DEPARTMENT differs from Department only in case, and it is still refused.
            var again = await Fields(db).AddCustomField(new AddCustomField { Name = "DEPARTMENT", Type = UserDescriptionType.String });
            Assert.IsNotType<OkObjectResult>(again.Result);
            var noOptions = await Fields(db).AddCustomField(new AddCustomField { Name = "Shift", Type = UserDescriptionType.Dropdown, Options = new() });
            Assert.IsNotType<OkObjectResult>(noOptions.Result);

            using var ctx = await db.Db();
            // SingleAsync proves neither refused call stored a field.
            var field = await ctx.UserDescriptionFields.Include(a => a.FieldOptions).SingleAsync();
            Assert.Equal(id, field.Id);
            // The options are sorted before comparing, so the order they were stored in doesn't
            // matter.
            Assert.Equal(new[] { "Sales", "Works" }, field.FieldOptions.Select(a => a.Name).OrderBy(a => a));
        }
    }
}
