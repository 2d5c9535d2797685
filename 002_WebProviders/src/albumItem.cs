/*
 * Abstract base for an album that holds its metadata, an image list and plain loading flags, with
 * a change notification that subclasses can raise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace WebProviders
{
    public abstract class albumItem : INotifyPropertyChanged
    {
        public List<imageItem> _Images = new List<imageItem>();

        #region Properties
        public abstract List<imageItem> Images { get; }

        public string KEY { get; set; }
        public string ID { get; set; }
        public string Title { get; set; }
        public string Count { get; set; }
        public DateTime LastModified { get; set; }
        public string Thumbnail { get; set; }

        /// <summary>
        /// Plain fields: setting them raises no PropertyChanged.
        /// </summary>
        public bool isLoading;
		public bool isLoaded;
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

		protected void PropChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
		#endregion
        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares _Images and every other reference with
        /// the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
