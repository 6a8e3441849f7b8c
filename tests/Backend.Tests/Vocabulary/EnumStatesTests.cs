using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.WebServices.TimeSpanStatesService;

namespace Backend.Tests.Vocabulary
{
    /// <summary>
    /// The time-zone mode choices carry the Enums resource text and the MappedToColor colours, and
    /// leave out the members marked IsSelectable(false).
    /// </summary>
    public class EnumStatesTests
    {
        [Fact]
        public void DoorModesComeWithTextAndColoursWithoutTheUnselectable()
        {
            var states = new StatesResponse<DoorTimeZoneMode>();

            Assert.DoesNotContain(states, s => s.index == (int)DoorTimeZoneMode.Unknown);
            var card = Assert.Single(states, s => s.index == (int)DoorTimeZoneMode.Card);
            Assert.Equal("Card", card.name);
            Assert.Equal(("#ffe400", "#FFEB33", "#000"), (card.color, card.hoverColor, card.textColor));
        }
    }
}
