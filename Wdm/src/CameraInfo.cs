/*
 * Lists the DirectShow video input devices as CameraInfo objects whose ID is the device moniker
 * string; Camera later opens the device from that string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AForge.Video.DirectShow;
using Mars.Common.Logging;
using Mars.inPhoto.Core;

namespace Mars.inPhoto.Wdm
{
    public class CameraList : CameraListBase
    {
        public override ReadOnlyCollection<ICameraInfo> Get()
        {
            var list = new List<ICameraInfo>();
            try
            {
                var cameras = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                var cameraInfos = cameras.Cast<FilterInfo>().Select(videoDevice => new CameraInfo(videoDevice));
                list.AddRange(cameraInfos);
            }
            catch (ApplicationException e)
            {
                Log.ErrorFormat("Error reading camera list: {0}", e);
                // An enumeration failure is logged and returns an empty list rather than throwing,
                // so callers see it as no cameras found.
                list.Clear();
            }
            if (list.Count > 0)
                Log.DebugFormat("Found cameras: {0}", string.Join(", ", list.Select(e => e.Name)));
            else
                Log.Debug("No cameras found");
            return list.AsReadOnly();
        }
    }

    public class CameraInfo : CameraInfoBase
    {
        public CameraInfo(FilterInfo filterInfo)
        {
            Name = filterInfo.Name;
            ID = filterInfo.MonikerString;
        }
    }
}
