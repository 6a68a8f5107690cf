using System;
using MonitoredUndo;

namespace Animator.Model
{
    /// <summary>
    /// A YouTube video shown in an embedded player.
    /// </summary>
    [Serializable()]
    public class EYoutube : Element
    {
        public override string TypeDisplayname
        {
            get { return "YouTube"; }
        }

        private string videoURL;
        /// <summary>
        /// Address the video was chosen by
        /// </summary>
        public string VideoURL
        {
            get { return videoURL; }
            set
            {
                if (videoURL == value) return;
                DefaultChangeFactory.OnChanging(this, "VideoURL", videoURL, value);
                videoURL = value;
                FirePropertyChanged("VideoURL");
            }
        }

        private string videoId;
        /// <summary>
        /// YouTube id of the video
        /// </summary>
        public string VideoId
        {
            get { return videoId; }
            set
            {
                if (videoId == value) return;
                DefaultChangeFactory.OnChanging(this, "VideoId", videoId, value);
                videoId = value;
                FirePropertyChanged("VideoId");
            }
        }

        private double ratioPercent;
        /// <summary>
        /// Height of the player in percent of its width
        /// </summary>
        public double RatioPercent
        {
            get { return ratioPercent; }
            set
            {
                if (ratioPercent == value) return;
                DefaultChangeFactory.OnChanging(this, "RatioPercent", ratioPercent, value);
                ratioPercent = value;
                FirePropertyChanged("RatioPercent");
            }
        }
        /// <summary>
        /// Sets the video chosen by the user: its address, its id and the height of the player in
        /// percent of its width (56.25 for 16:9).
        /// </summary>
        public void InitVideoElementManually(string videoURL, string videoId, double ratioPercent)
        {
            VideoURL = videoURL;
            VideoId = videoId;
            RatioPercent = ratioPercent;
        }
    }
}
