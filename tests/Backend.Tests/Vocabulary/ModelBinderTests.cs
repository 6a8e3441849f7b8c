/*
 * Exercises ModelBinder.Bind on a plain class. Bind applies each name/value change only to
 * properties marked SupportsModelBinding, converting the string value to the property's type and
 * trimming strings. A change to an unmarked property throws InvalidPropertySpecifiedException and
 * leaves the property as it was. A ModelBinderCustomCheck that returns a failed ValidationResult
 * makes Bind throw InvalidPropertyValidationException carrying that result.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ModelBinder;

namespace Backend.Tests.Vocabulary
{
    /// <summary>
    /// The edit endpoints apply a PATCH as a list of name/value changes through ModelBinder.Bind:
    /// only properties marked for binding change, and a custom check can refuse a value.
    /// </summary>
    public class ModelBinderTests
    {
        public class Door
        {
            [SupportsModelBinding] public string Name { get; set; }
            [SupportsModelBinding] public int? Area { get; set; }
            [SupportsModelBinding] public bool Enabled { get; set; }
            /// <summary>
            /// Deliberately left unmarked, so it serves as the property Bind must refuse.
            /// </summary>
            public int SiteId { get; set; }
        }

        private static PatchPropertyUpdate Change(string name, object value) => new() { Name = name, Value = value };

        [Fact]
        public async Task PatchChangesTheNamedFieldsOnly()
        {
            var door = new Door { Name = "Old", Area = 4, Enabled = false, SiteId = 7 };

            // The string "true" is converted to bool, and "  Front door " is trimmed before it is
            // set.
            await ModelBinder.Bind(door, new[] { Change("Name", "  Front door "), Change("Enabled", "true") });

            Assert.Equal("Front door", door.Name);
            Assert.True(door.Enabled);
            // Area keeps its value of 4 because no change names it.
            Assert.Equal(4, door.Area);
            await Assert.ThrowsAsync<InvalidPropertySpecifiedException>(
                () => ModelBinder.Bind(door, new[] { Change("SiteId", "9") }));
            Assert.Equal(7, door.SiteId);
        }

        [Fact]
        public async Task CheckRefusesAForbiddenValue()
        {
            var door = new Door { Name = "Old", Area = 4 };
            // The check fails only for the value "0" and names the property, so the refused
            // result's MemberNames holds "Area".
            var check = ModelBinderCustomCheck<Door, DbContext>.Create(a => a.Area,
                (context, record, property, value) => Task.FromResult(value?.ToString() == "0"
                    ? new ValidationResult("Area 0 is not allowed", new[] { property.Name })
                    : ValidationResult.Success));

            // The context argument is null here; this check ignores it.
            await ModelBinder.Bind<Door, DbContext>(door, new[] { Change("Area", "12") }, null, check);
            var refused = await Assert.ThrowsAsync<InvalidPropertyValidationException>(
                () => ModelBinder.Bind<Door, DbContext>(door, new[] { Change("Area", "0") }, null, check));

            // The refused bind leaves Area at 12, the value from the accepted bind.
            Assert.Equal(12, door.Area);
            Assert.Equal(new[] { "Area" }, refused.ValidationResult.MemberNames);
        }
    }
}
