/*
 * Data items for people and images that report changes through INotifyPropertyChanged so bound
 * views can refresh. userItem notifies from each setter except ID and defines equality by ID,
 * names and picture path. imageItem notifies only for Download and Thumbnail.
 */
using System.ComponentModel;
using System.IO;

namespace WebProviders {
	public class userItem : INotifyPropertyChanged 
	{
		public string ID { get; set; }
		string _FirstName = "";
		string _LastName = "";
		/// <summary>
		/// Default picture path used until ProfilePicturePath is set.
		/// </summary>
		string _ProfilePicturePath = "./facebook-profile-picture-no-pic-avatar.jpg";

		#region Properties
		/// <summary>
		/// Computed from the two names; changing either raises no notification for FullName itself.
		/// </summary>
		public string FullName { get { return FirstName + ' ' + LastName; } }

		public string FirstName
		{
			set
			{
				_FirstName = value;
				PropChanged("FirstName");
			}
			get { return _FirstName; }
		}

		public string LastName
		{
			set
			{
				_LastName = value;
				PropChanged("LastName");
			}
			get { return _LastName; }
		}

		public string ProfilePicturePath
		{
			set
			{
				_ProfilePicturePath = value;
				PropChanged("ProfilePicturePath");
			}
			get { return _ProfilePicturePath; }
		}

		private bool _IsChecked = false;
		public bool IsChecked
		{
			set
			{
				_IsChecked = value;
				PropChanged("IsChecked");
			}
			get { return _IsChecked; }
		}
        #endregion

        #region override function
		/// <summary>
		/// IsChecked is not compared, so a checked and an unchecked copy of the same user are
		/// equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			userItem user = (obj as userItem);
			if (user == null)
				return false;

			if (user.ID != this.ID)
				return false;

			if (user.FirstName != this.FirstName)
				return false;

			if (user.LastName != this.LastName)
				return false;

			if (user.ProfilePicturePath != this.ProfilePicturePath)
				return false;

			return true;
		}
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
		protected void PropChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
        #endregion
    }

    public abstract class imageItem : INotifyPropertyChanged
    {
        #region Properties
        string _Thumbnail = "";

        bool _Download = false;
        public string ID { get; set; }
        public string Name { get; set; }
        public bool Download { get { return _Download; } set { _Download = value; PropChanged("Download"); } }
        public FileInfo FullResImage { get; set; }
        public string Original { get; set; }
        /// <summary>
        /// The change is reported as ImageThumbnail rather than the property's own name, so
        /// listeners must watch that name.
        /// </summary>
        public string Thumbnail { get { return _Thumbnail; } set { _Thumbnail = value; PropChanged("ImageThumbnail"); } }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Private, so subclasses cannot raise notifications for their own properties.
		/// </summary>
		private void PropChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
		#endregion
    }
}
