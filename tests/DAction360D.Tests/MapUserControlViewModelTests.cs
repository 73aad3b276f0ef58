/*
 * Tests the map view model: which location entry it exposes for a playback position and file, and
 * how zoom is clamped and notified. A file's location list is read as one entry per second of
 * playback. The tests therefore pair UpdateFileData with UpdateCurrentPosition and check Location
 * by reference against the list's own objects.
 */
using System.Collections.Generic;
using System.Linq;
using DAction360D.Models.DataBase;
using DAction360D.ViewModels.UserControls;
using Xunit;

namespace DAction360D.Tests
{
    public class MapUserControlViewModelTests
    {
        /// <summary>
        /// Builds a file with count locations whose Ids start at zero. A negative count gives a
        /// null Locations list, so the null case shares this helper with the empty one.
        /// </summary>
        private static FileData FileWith(int count) => new FileData
        {
            Locations = count < 0 ? null : Enumerable.Range(0, count).Select(i => new LocationData { Id = i, Lat = 35 + i, Lon = 139 }).ToList()
        };

        [Fact]
        public void ShowsFirstSecondOfEachFileItIsGiven()
        {
            FileData first = FileWith(3), second = FileWith(2);
            var vm = new MapUserControlViewModel(first, new[] { first, second });
            Assert.Same(first.Locations[0], vm.Location);

            // A position of 2500 ms would pick index 2 in the three-entry file. Switching to the
            // two-entry file still shows its first entry, so the old position does not carry
            // across files.
            vm.UpdateCurrentPosition(2500);
            vm.UpdateFileData(second);

            Assert.Same(second.Locations[0], vm.Location);
        }

        [Theory]
        [InlineData(3, 1999, 1)]   // one entry a second
        [InlineData(3, 3000, 2)]   // the very end keeps the last entry
        [InlineData(3, 4000, -1)]  // past the end: none
        [InlineData(3, -1, -1)]    // negative position
        [InlineData(0, 0, -1)]     // empty location list
        [InlineData(-1, 0, -1)]    // no location list
        public void PicksEntryOfPosition(int count, long ms, int expectedIndex)
        {
            FileData file = FileWith(count);
            // Starting with no file and no list shows that UpdateFileData alone is enough to set
            // up the lookup.
            var vm = new MapUserControlViewModel(null, null);

            vm.UpdateFileData(file);
            vm.UpdateCurrentPosition(ms);

            Assert.Same(expectedIndex < 0 ? null : file.Locations[expectedIndex], vm.Location);
        }

        [Theory]
        [InlineData(true, 1, 16)]
        [InlineData(true, 30, MapUserControlViewModel.MaxZoomLevel)]
        [InlineData(false, 30, MapUserControlViewModel.MinZoomLevel)]
        public void ZoomStaysWithinBounds(bool zoomIn, int presses, int expected)
        {
            var vm = new MapUserControlViewModel(null, null);
            var changes = new List<string>();
            // Records every property name raised, so any extra notification at a bound would show
            // up in the count below.
            vm.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            for (int i = 0; i < presses; i++)
            {
                if (zoomIn) vm.IncrementZoom(); else vm.DecrementZoom();
            }

            // One press in goes from 15 to 16 and expects one ZoomLevel notification. Thirty
            // presses must end on the bound, and the count must equal only the steps taken from 15
            // to it.
            Assert.Equal(expected, vm.ZoomLevel);
            // Presses at a bound change nothing and notify nothing (the default level is 15).
            Assert.Equal(System.Math.Abs(expected - 15), changes.Count(n => n == "ZoomLevel"));
        }
    }
}
