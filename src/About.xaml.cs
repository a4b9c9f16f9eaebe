using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.ComponentModel;

namespace SMI2
{
	public partial class About : Window, INotifyPropertyChanged
	{
		#region Fields

		private string productName;
		private string version;
		private string copyright;
		private string description;

		#endregion

		#region Properties

		public string Description
		{
			get { return description; }
			set 
			{
				// Each setter raises PropertyChanged only on a real change; the XAML binds to
				// these properties by name.
				if (description == value) return;
				description = value;
				OnPropertyChanged("Description");
			}
		}

		public string Copyright
		{
			get { return copyright; }
			set
			{
				if (copyright == value) return;
				copyright = value;
				OnPropertyChanged("Copyright");
			}
		}

		public string Version
		{
			get { return version; }
			set
			{
				if (version == value) return;
				version = value;
				OnPropertyChanged("Version");
			}
		}

		public string ProductName
		{
			get { return productName; }
			set
			{
				if (productName == value) return;
				productName = value;
				OnPropertyChanged("ProductName");
			}
		}

		public string AssemblyTitle
		{
			get
			{
				// Get all Title attributes on this assembly
				object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
				// If there is at least one Title attribute
				if (attributes.Length > 0)
				{
					// Select the first one
					AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
					// If it is not an empty string, return it
					if (titleAttribute.Title != "")
					{
						return titleAttribute.Title;
					}
				}
				// If there was no Title attribute, or if the Title attribute was the empty string, return the .exe name
				return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
			}
		}

		public string AssemblyVersion
		{
			get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
		}

		public string AssemblyDescription
		{
			get
			{
				// Get all Description attributes on this assembly
				object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
				// If there aren't any Description attributes, return an empty string
				if (attributes.Length == 0)
					return "";
				// If there is a Description attribute, return its value
				return ((AssemblyDescriptionAttribute)attributes[0]).Description;
			}
		}

		public string AssemblyProduct
		{
			get
			{
				// Get all Product attributes on this assembly
				object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
				// If there aren't any Product attributes, return an empty string
				if (attributes.Length == 0)
					return "";
				// If there is a Product attribute, return its value
				return ((AssemblyProductAttribute)attributes[0]).Product;
			}
		}

		public string AssemblyCopyright
		{
			get
			{
				// Get all Copyright attributes on this assembly
				object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
				// If there aren't any Copyright attributes, return an empty string
				if (attributes.Length == 0)
					return "";
				// If there is a Copyright attribute, return its value
				return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
			}
		}

		public string AssemblyCompany
		{
			get
			{
				// Get all Company attributes on this assembly
				object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
				// If there aren't any Company attributes, return an empty string
				if (attributes.Length == 0)
					return "";
				// If there is a Company attribute, return its value
				return ((AssemblyCompanyAttribute)attributes[0]).Company;
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// The properties are set after InitializeComponent, and the bindings pick them up through
		/// PropertyChanged.
		/// </summary>
		public About()
		{
			InitializeComponent();
			// String104 is a format string that takes the title as {0}.
			this.Title = String.Format(Properties.Resources.String104, AssemblyTitle);
			ProductName = AssemblyProduct;
			var verArr = AssemblyVersion.Split(new [] { '.' });
			Version = String.Format(Properties.Resources.String105, verArr[0], verArr[1], verArr[3]);
			Copyright = AssemblyCopyright;
			Description = AssemblyDescription;
		}

		public About(Window parent)
			: this()
		{
			// Owner has to be set for CenterOwner to centre the window on the parent.
			this.Owner = parent;
		}

		#endregion

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		#endregion

		#region Private Methods

		void OnOk(object sender, RoutedEventArgs e) 
		{
			this.Close();
		}

		#endregion
	}
}
