using System;
using DAction360D.Common;
using DAction360D.Models.DataBase;
using DAction360D.Player;

namespace DAction360D.ViewModels.UserControls
{
    /// <summary>
    /// The GPS position of the playing second. No map service can be had, so the view shows the
    /// position, the speed and the zoom level as text.
    /// </summary>
    class MapUserControlViewModel : ViewModelBase
    {
        public const int MinZoomLevel = 1;
        public const int MaxZoomLevel = 20;
        private const int DefaultZoomLevel = 15;

        /// <summary>
        /// RMC sentences give the speed in knots.
        /// </summary>
        private const double KnotToKph = 1.852;
        private const double KnotToMph = 1.15078;

        private FileData _current;

        /// <summary>
        /// The track of a drive group would be drawn by a map, which can't be had here.
        /// </summary>
        public MapUserControlViewModel(FileData current, FileData[] track)
        {
            _current = current;
            UpdateCurrentPosition(0);
        }

        private LocationData _Location;
        /// <summary>
        /// The location entry of the current second, or null.
        /// </summary>
        public LocationData Location
        {
            get { return _Location; }
            private set
            {
                _Location = value;
                RaisePropertyChanged("Location");
                RaisePropertyChanged("Speed");
                RaisePropertyChanged("SpeedUnit");
            }
        }

        /// <summary>
        /// The speed in the unit the Display menu chose.
        /// </summary>
        public double? Speed
        {
            get
            {
                bool mph = UserSettings.GetDisplaySpeedFormat() == DisplaySpeedFormatType.DisplaySpeedFormatMph;
                return _Location?.Speed * (mph ? KnotToMph : KnotToKph);
            }
        }

        public string SpeedUnit
        {
            get
            {
                return UserSettings.GetDisplaySpeedFormat() == DisplaySpeedFormatType.DisplaySpeedFormatMph ?
                    ResourceUtil.GetLanguagesResource("MenuDisplaySpeedFormatMph") : ResourceUtil.GetLanguagesResource("MenuDisplaySpeedFormatKph");
            }
        }

        private int _ZoomLevel = DefaultZoomLevel;
        public int ZoomLevel
        {
            get { return _ZoomLevel; }
            private set
            {
                if (_ZoomLevel != value)
                {
                    _ZoomLevel = value;
                    RaisePropertyChanged("ZoomLevel");
                }
            }
        }

        public void UpdateFileData(FileData fileData)
        {
            _current = fileData;
            UpdateCurrentPosition(0);
        }

        /// <summary>
        /// Picks the location entry of the given position in the current file: one entry a second.
        /// At the very end of the file (index equal to the count) the last entry stays; past it
        /// there is none.
        /// </summary>
        public void UpdateCurrentPosition(long msPositionInSegment)
        {
            var locations = _current?.Locations;
            if (locations == null || locations.Count == 0 || msPositionInSegment < 0)
            {
                Location = null;
                return;
            }

            int index = (int)(msPositionInSegment / 1000);
            if (index < locations.Count)
            {
                Location = locations[index];
            }
            else if (index == locations.Count)
            {
                Location = locations[locations.Count - 1];
            }
            else
            {
                Location = null;
            }
        }

        public void IncrementZoom()
        {
            ZoomLevel = Math.Min(ZoomLevel + 1, MaxZoomLevel);
        }

        public void DecrementZoom()
        {
            ZoomLevel = Math.Max(ZoomLevel - 1, MinZoomLevel);
        }
    }
}
