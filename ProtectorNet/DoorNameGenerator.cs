/*
 * Builds default door and reader names for a panel with a given number of doors. A trailing panel
 * or door marker is cut from the panel name first. One door then takes that base name, two doors
 * are split on the localized And marker into two names when possible, and other counts get
 * numbered names. Each door name becomes a GeneratedDoorReaderName, which derives a reader name
 * from it.
 */
using System.Collections.Generic;
namespace ProtectorNet {
    public static class DoorNameGenerator {
        private static readonly string _panelMarker = ProtectorNet.Lang.SystemWide.Panel;
        private static readonly string _doorMarker = ProtectorNet.Lang.SystemWide.Door;
        private static readonly string[] _multiAlternateMarkers = new[] { ProtectorNet.Lang.Generic.And };
        private static readonly string _singleDoorFormatString = ProtectorNet.Lang.DefaultNames.Single_Door_Name;
        private static readonly string _multiDoorFormatString = ProtectorNet.Lang.DefaultNames.Multi_Door_Name;

        public static IEnumerable<GeneratedDoorReaderName> GenerateDoorNamesFromPanelName(string panelName, int numberOfDoors) {
            var names = new List<GeneratedDoorReaderName>(numberOfDoors);

            var strbeforeLetter = panelName;
            // Zero or a negative count returns the empty list.
            if (numberOfDoors <= 0)
                return names;
            if (panelName.EndsWith(_panelMarker, System.StringComparison.CurrentCultureIgnoreCase)) {
                strbeforeLetter = panelName.Substring(0, panelName.Length - _panelMarker.Length).Trim();
            }

            // Both suffix checks test the original panel name, so when both match, the door-marker
            // cut wins.
            if (panelName.EndsWith(_doorMarker, System.StringComparison.CurrentCultureIgnoreCase)) {
                strbeforeLetter = panelName.Substring(0, panelName.Length - _doorMarker.Length).Trim();
            }
            // One door keeps the base name if it still ends with the door marker, else gets the
            // single-door format.
            if (numberOfDoors == 1) {
                if (strbeforeLetter.EndsWith(_doorMarker, System.StringComparison.CurrentCultureIgnoreCase))
                    names.Add(new GeneratedDoorReaderName(strbeforeLetter));
                else
                    names.Add(new GeneratedDoorReaderName(string.Format(_singleDoorFormatString, strbeforeLetter)));
            } else if (numberOfDoors == 2) {
                string foundSplitter = null;
                foreach (var alternateSplitter in _multiAlternateMarkers) {
                    // Only a marker past position zero counts, so a name that starts with it is
                    // not split.
                    if (strbeforeLetter.IndexOf(alternateSplitter, System.StringComparison.CurrentCultureIgnoreCase) > 0) {
                        foundSplitter = alternateSplitter;
                        break;
                    }
                }
                if (foundSplitter != null) {
                    // Split compares ordinally, unlike the case-insensitive search above, and
                    // drops empty pieces. Anything but exactly two pieces, such as three names,
                    // falls back to numbering.
                    var span = strbeforeLetter.Split(new[] { foundSplitter }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (span.Length != 2) {
                        for (var i = 1; i <= numberOfDoors; i++) {
                            names.Add(new GeneratedDoorReaderName(string.Format(_multiDoorFormatString, strbeforeLetter, i)));
                        }
                    } else {
                        // Each trimmed half is named like a single door.
                        if (span[0].Trim().EndsWith(_doorMarker, System.StringComparison.CurrentCultureIgnoreCase))
                            names.Add(new GeneratedDoorReaderName(span[0].Trim()));
                        else
                            names.Add(new GeneratedDoorReaderName(string.Format(_singleDoorFormatString, span[0].Trim())));

                        if (span[1].Trim().EndsWith(_doorMarker, System.StringComparison.CurrentCultureIgnoreCase))
                            names.Add(new GeneratedDoorReaderName(span[1].Trim()));
                        else
                            names.Add(new GeneratedDoorReaderName(string.Format(_singleDoorFormatString, span[1].Trim())));
                    }
                } else {
                    for (var i = 1; i <= numberOfDoors; i++) {
                        names.Add(new GeneratedDoorReaderName(string.Format(_multiDoorFormatString, strbeforeLetter, i)));
                    }
                }
            } else {
                // Numbering starts at 1; the base name is format argument 0 and the number is
                // argument 1.
                for (var i = 1; i <= numberOfDoors; i++) {
                    names.Add(new GeneratedDoorReaderName(string.Format(_multiDoorFormatString, strbeforeLetter, i)));
                }
            }
            return names;
        }
    }

    public struct GeneratedDoorReaderName {
        private static readonly string ReaderFormatString = ProtectorNet.Lang.DefaultNames.Reader_Name;

        public string DoorName { get; set; }
        public string ReaderName { get; set; }

        /// <summary>
        /// ReaderName is computed once, so assigning DoorName later leaves it unchanged.
        /// </summary>
        public GeneratedDoorReaderName(string doorName) {
            DoorName = doorName;
            ReaderName = string.Format(ReaderFormatString, DoorName);
        }
    }


}
