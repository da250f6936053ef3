using System;
using System.Linq;
using System.Windows;			// required for base classes
using System.Windows.Controls;	// required for controls
using System.Windows.Navigation;// required for Hyperlink
using System.Xml;				// required for XmlDocument
using System.Reflection;		// required for Assembly
using System.Windows.Data;		// required for databinding
using System.Diagnostics;
using System.IO;

namespace BraviBexControl {
    /// <summary>
    /// WPF service which provides a about wpf window component with app version information.
    /// </summary>
    public partial class WPFAboutBox1 : Window {
        // Application info XPath queries
        // Basic
        const string xpathTitle = "Title";
        /// <summary>
        /// Each name is used both as a property name on the matching Assembly*Attribute and as an
        /// XPath relative to the ApplicationInfo resource.
        /// </summary>
        const string xpathDescription = "Description";
        const string xpathProduct = "Product";
        const string xpathCopyright = "Copyright";
        const string xpathCompany = "Company";
        // Deep
        const string xpathAppInfo = "ApplicationInfo/";
        /// <summary>
        /// Fallback XPaths into the ApplicationInfo XmlDataProvider declared in the window
        /// resources.
        /// </summary>
        const string xpathAppInfoTitle = "ApplicationInfo/Title";
        const string xpathAppInfoVersion = "ApplicationInfo/Version";
        const string xpathAppInfoDescription = "ApplicationInfo/Description";
        const string xpathAppInfoProduct = "ApplicationInfo/Product";
        const string xpathAppInfoCopyright = "ApplicationInfo/Copyright";
        const string xpathAppInfoCompany = "ApplicationInfo/Company";
        // Link
        const string xpathAppInfoLink = "ApplicationInfo/Link";
        /// <summary>
        /// The @ selects the Uri attribute, which GetLogicalResourceString reads through node.Value
        /// instead of InnerText.
        /// </summary>
        const string xpathAppInfoLinkUri = "ApplicationInfo/Link/@Uri";

        // Private fields
        XmlDocument aboutBoxXmlDocument = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="WPFAboutBox1"/> class.
        /// </summary>
        protected WPFAboutBox1() {
            // The resource document is loaded lazily on first use by ResourceXmlDocument.
            aboutBoxXmlDocument = null;
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WPFAboutBox1"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public WPFAboutBox1(Window parent)
            : this() {
            // Setting Owner lets WindowStartupLocation="CenterOwner" center the window on the
            // parent.
            Owner = parent;
        }

        /// <summary>
        /// Called when [link request navigate].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.RequestNavigateEventArgs"/> instance containing the event data.</param>
        private void OnLinkRequestNavigate(object sender, RequestNavigateEventArgs e) {
            // Only non-empty links are opened with the shell's default handler; otherwise the
            // event is left unhandled.
            if (e.Uri != null &&
                string.IsNullOrEmpty(e.Uri.OriginalString) == false) {
                string url = e.Uri.AbsoluteUri;
                ProcessStartInfo info = new ProcessStartInfo(url);
                Process.Start(info);
                e.Handled = true;
            }
        }
        #region Private Methods
        /// <summary>
        /// Gets the product title
        /// </summary>
        public string ProductTitle {
            // Lookup order: AssemblyTitleAttribute, then the ApplicationInfo Title element, then
            // the executing assembly's file name without extension.
            get {
                // Default title is the document title.
                string result = GetAssemblyAttribute<AssemblyTitleAttribute>(xpathTitle, xpathAppInfoTitle);

                // If no title found, try and get it from the main module
                if (string.IsNullOrEmpty(result)) {
                    // CodeBase is a file URI, but GetFileNameWithoutExtension still takes only the
                    // last path segment, e.g. ".../BraviBex.exe" gives "BraviBex".
                    result = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the version string.
        /// </summary>
        /// <value>The version.</value>
        public string Version {
            get {
                string result = string.Empty;
                // An assembly name normally carries a version, so the ApplicationInfo Version
                // element is read only when it is null.
                Version version = Assembly.GetExecutingAssembly().GetName().Version;

                if (version != null) {
                    result = version.ToString();
                }
                else {
                    result = GetLogicalResourceString(xpathAppInfoVersion);
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the description string.
        /// </summary>
        /// <value>The description string.</value>
        public string Description {
            get {
                return GetAssemblyAttribute<AssemblyDescriptionAttribute>(xpathDescription, xpathAppInfoDescription);
            }
        }

        /// <summary>
        /// Gets the product string.
        /// </summary>
        /// <value>The product string.</value>
        public string Product {
            get {
                return GetAssemblyAttribute<AssemblyProductAttribute>(xpathProduct, xpathAppInfoProduct);
            }
        }

        /// <summary>
        /// Gets the copyright string.
        /// </summary>
        /// <value>The copyright string.</value>
        public string Copyright {
            get {
                return GetAssemblyAttribute<AssemblyCopyrightAttribute>(xpathCopyright, xpathAppInfoCopyright);
            }
        }

        /// <summary>
        /// Gets the company string.
        /// </summary>
        /// <value>The company string.</value>
        public string Company {
            get {
                return GetAssemblyAttribute<AssemblyCompanyAttribute>(xpathCompany, xpathAppInfoCompany);
            }
        }

        /// <summary>
        /// Gets the website link text string from the about box info file.
        /// </summary>
        /// <value>Website link text string.</value>
        public string LinkText {
            get {
                return GetLogicalResourceString(xpathAppInfoLink);
            }
        }

        /// <summary>
        /// Gets the website link uri string from the about box info file.
        /// </summary>
        /// <value>Website link uri string.</value>
        public string LinkUri {
            get {
                return GetLogicalResourceString(xpathAppInfoLinkUri);
            }
        }

        /// <summary>
        /// Looks for version info in Assembly attributes
        /// </summary>
        /// <typeparam name="T">Assembly attribute type</typeparam>
        /// <param name="propertyName">Assembly property information</param>
        /// <param name="fallbackXPathQuery">Fallback XPath query if assembly attributes are empty</param>
        /// <returns></returns>
        string GetAssemblyAttribute<T>(string propertyName, string fallbackXPathQuery) {
            // Only the first attribute of type T is used; the fallback XPath is queried when none
            // exists, the property is missing, or its value is an empty string.
            string result = string.Empty;

            // Look in Assembly attributes
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), false);

            if (attributes.Length > 0) {
                T assemblyAttributeInfo = (T)attributes[0];
                PropertyInfo propertyInfo = assemblyAttributeInfo.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);

                // If the property has been found, read it.
                if (propertyInfo != null) {
                    // The "as string" cast yields null for a non-string property, and null is not
                    // equal to string.Empty, so such a result skips the fallback and is returned
                    // as null.
                    result = propertyInfo.GetValue(attributes[0], null) as string;
                }
            }

            // If result could not be found in Assembly attributes
            // query the fallback XPath for a result
            if (result == string.Empty) {
                result = GetLogicalResourceString(fallbackXPathQuery);
            }
            return result;
        }

        /// <summary>
        /// Gets the xml document used for areabox info content
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        protected virtual XmlDocument ResourceXmlDocument {
            get {
                // The document is cached after the first successful lookup; while the resource
                // cannot be found, each call searches again.
                if (aboutBoxXmlDocument == null) {
                    XmlDataProvider dataProvider = TryFindResource("ApplicationInfo") as XmlDataProvider;
                    if (dataProvider != null) {
                        // An XmlDataProvider with inline XData may not have loaded its document
                        // yet when this is read, in which case null is cached and the fallbacks
                        // return empty strings.
                        aboutBoxXmlDocument = dataProvider.Document;
                    }
                }
                return aboutBoxXmlDocument;
            }
        }

        /// <summary>
        /// Gets the string for the specified xml document xpath query in the 
        /// application info resource xml document.
        /// </summary>
        /// <param name="xpathQuery">The XPath query.</param>
        /// <returns></returns>
        protected virtual string GetLogicalResourceString(string xpathQuery) {
            // Default return value is empty
            string result = string.Empty;
            XmlDocument xmlDocument = ResourceXmlDocument;

            if (xmlDocument != null) {
                // Queries run from the document root, so paths start at the ApplicationInfo
                // element; the provider's own XPath setting does not apply here.
                XmlNode node = xmlDocument.SelectSingleNode(xpathQuery);
                if (node != null) {
                    // An attribute node's value is its text; for elements InnerText joins the text
                    // of all descendants.
                    if (node is XmlAttribute) {
                        result = node.Value;
                    }
                    else {
                        result = node.InnerText;
                    }
                }
            }
            // Returns an empty string, never null, when the document or the node is missing.
            return result;
        }
        #endregion

        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e) {

        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
    }
}
