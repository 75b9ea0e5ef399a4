/*
 * Wraps an arbitrary object (Content) as a list entry and uses reflection on its properties to
 * produce display text, sort order, a search score and an entity key. Filter ranks a search string
 * against the entry, and callers can replace it with SearchFunctionOverride. Caller-supplied
 * delegates decide deactivation, strikethrough and checkbox state from Content. The Order lookup
 * and the search text are cached on first use, so later changes to Content are not picked up. Only
 * Background raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace BelveDex
{
    public class PflegeListBoxItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Filter returns NO_MATCH or one of the *_RANGESTART values: exact display match 20000,
        /// prefix match 40000, word match 0.
        /// </summary>
        public const int NO_MATCH = -1;
        public const int MATCH_RANGESTART = 0;
        public const int MATCH_RANGEEND = 10000;

        public const int EXACT_MATCH_RANGESTART = 20000;
        public const int EXACT_MATCH_RANGEEND = 30000;

        public const int START_MATCH_RANGESTART = 40000;
        public const int START_MATCH_RANGEEND = 50000;
        
        /// <summary>
        /// The reflection lookup for Content's Order property runs only once. If Content is null or
        /// has no Order at that moment, _getOrder stays null for good.
        /// </summary>
        private bool _getOrderChecked = false;
        private System.Reflection.MethodInfo _getOrder = null;
        private int _OrderDefault;
        public delegate Int32 dlgDoSearch(object obj, string DisplayMember, string search);

        public dlgDoSearch SearchFunctionOverride { get; set; }

        private Brush _istDeaktiviertColor = Brushes.Black;

        public Nullable<int> OrderOverride { get; set; }
        /// <summary>
        /// The result comes from the first source found: a special element's Order field, then
        /// OrderOverride, then Content's Order property, then _OrderDefault (0 unless DefaultOrder
        /// was set). The (int) cast requires Content's Order to be an int.
        /// </summary>
        public int Order { get {
                if (this is TheBaseSpecialElement)
                    return (this as TheBaseSpecialElement).Order;
                if (OrderOverride != null)
                    return OrderOverride.Value;
                if (! _getOrderChecked)
                {
                    _getOrderChecked = true;
                    if(Content != null)
                        if (Content.GetType().GetProperties().Where(n => n.Name == "Order").Any())
                            _getOrder =  Content.GetType().GetProperty("Order").GetAccessors()[0];
                }
                if (_getOrder != null)
                    return (int)_getOrder.Invoke(Content, null);
                return _OrderDefault;
            } }

        /// <summary>
        /// Write-only, it sets the last-resort value of Order.
        /// </summary>
        public int DefaultOrder
        {
            set
            {
                _OrderDefault = value;
            }
        }
        /// <summary>
        /// The name is either one property or two or three property names separated by single
        /// spaces, and each named property must be a string. "A B" gives "A  (B)", or just A when B
        /// is blank. "A B C" gives "A B  (C)", or "A B" when C is blank. Any other count returns
        /// "".
        /// </summary>
        public string DisplayMember { get {
                if (string.IsNullOrEmpty(DisplayMemberPropertyName))
                    return "";
                if (DisplayMemberPropertyName.Contains(' '))
                {
                    var tmp = DisplayMemberPropertyName.Split(' ');
                    if (tmp.Length == 2)
                    {
                        string nr = (string)this.Content.GetType().GetProperty(tmp[1]).GetAccessors()[0].Invoke(this.Content, null);
                        if (string.IsNullOrWhiteSpace(nr))
                            return (string)this.Content.GetType().GetProperty(tmp[0]).GetAccessors()[0].Invoke(this.Content, null);
                        else
                            return ((string)this.Content.GetType().GetProperty(tmp[0]).GetAccessors()[0].Invoke(this.Content, null) + "  (" + nr + ")").Trim();
                    } else if (tmp.Length == 3)
                    {
                        string hauptInfo = (string)this.Content.GetType().GetProperty(tmp[2]).GetAccessors()[0].Invoke(this.Content, null);
                        if (string.IsNullOrWhiteSpace(hauptInfo))
                            return ((string)this.Content.GetType().GetProperty(tmp[0]).GetAccessors()[0].Invoke(this.Content, null) + " " + (string)this.Content.GetType().GetProperty(tmp[1]).GetAccessors()[0].Invoke(this.Content, null)).Trim();
                        else
                            return (((string)this.Content.GetType().GetProperty(tmp[0]).GetAccessors()[0].Invoke(this.Content, null) + " " + (string)this.Content.GetType().GetProperty(tmp[1]).GetAccessors()[0].Invoke(this.Content, null)).Trim() + "  (" + hauptInfo + ")").Trim();
                    }
                    return "";
                } else
                {
                    return (string)this.Content.GetType().GetProperty(DisplayMemberPropertyName).GetAccessors()[0].Invoke(this.Content, null);
                }
            } }

        public TextDecorationCollection TextDecorations { get {
                // Without a delegate, or when it returns false, null means no decoration.
                if (IstDurchgestrichenFunc != null && IstDurchgestrichenFunc(Content))
                    return System.Windows.TextDecorations.Strikethrough;
                return null;
            } }

        public Func<object, bool> IstDeaktiviertFunc { get; set; }
        public Func<object, bool> IstDurchgestrichenFunc { get; set; }
        public Func<object, bool> CheckBox1Func { get; set; }
        public Func<object, bool> CheckBox2Func { get; set; }
        public Func<object, bool> CheckBox3Func { get; set; }

        public object Content { get; set; }
        public string DisplayMemberPropertyName { get; set; }

        /// <summary>
        /// The lowercase text of all string properties, built on the first Filter call that gets
        /// past the exact and prefix checks.
        /// </summary>
        string _Search = null;
        /// <summary>
        /// An override receives Content, the display text and the raw search. Otherwise a null
        /// Content never matches, and search must not be null. Example: for display text "Meier",
        /// "meier" gives 20000 and "mei" gives 40000. "ei xy" gives 0 only if both "ei" and "xy"
        /// occur in the cached text.
        /// </summary>
        public int Filter(string search)
        {
            if (this.SearchFunctionOverride != null)
                return this.SearchFunctionOverride(Content, DisplayMember, search);
            if (Content == null)
                return NO_MATCH;
            search = search.ToLower();
            if (DisplayMember != null && DisplayMember.ToLower() == search)
                return EXACT_MATCH_RANGESTART;
            if (DisplayMember != null && DisplayMember.ToLower().StartsWith(search))
                return START_MATCH_RANGESTART;

            if (_Search == null)
                _Search = GetSearchString(this);

            // Consecutive spaces produce empty parts, which every string contains.
            foreach(string searchPart in search.Split(' '))
            { 
                if (!_Search.Contains(searchPart))
                    return NO_MATCH;
            }
            return MATCH_RANGESTART;
        }

        /// <summary>
        /// Unwraps a PflegeListBoxItem to its Content, which must not be null. Each readable string
        /// property is followed by one space, and a null value adds only that space. For example,
        /// values "Ab" and null give "ab  ".
        /// </summary>
        public static string GetSearchString(object c)
        {
            object content = c;
            if (c is PflegeListBoxItem)
                content = (c as PflegeListBoxItem).Content;
            string tmp = "";
            foreach (var item in content.GetType().GetProperties())
            {
                if (item.PropertyType == typeof(string) && item.CanRead)
                {
                    string i = (string)item.GetAccessors()[0].Invoke(content, null);
                    tmp += i + " ";
                }
            }
            tmp = tmp.ToLower();
            return tmp;
        }

        public string EntityKey
        {
            get
            {
                // A Content type named X needs a public property named XNr. Its value is returned
                // as text, or null if there is no such property. A null property value throws on
                // ToString.
                string typName = Content.GetType().Name;
                typName +="Nr";
                var tmp = Content.GetType().GetProperties().Where(item => item.Name == typName).FirstOrDefault();
                if (tmp != null)
                    return tmp.GetAccessors()[0].Invoke(Content, null).ToString();
                return null;
            }
        }

        /// <summary>
        /// False when no delegate is set.
        /// </summary>
        public bool istDeaktiviert { get { return (IstDeaktiviertFunc != null && IstDeaktiviertFunc(Content)); } }

        public Brush istDeaktiviertColor
        {
            get { return _istDeaktiviertColor; }
            set
            {
                _istDeaktiviertColor = value;
            }
        }

        /// <summary>
        /// Background is the only property here that raises PropertyChanged. Setting
        /// istDeaktiviertColor does not notify bindings.
        /// </summary>
        private Brush _background = Brushes.White;
        public event PropertyChangedEventHandler PropertyChanged;

        public Brush Background
        {
            get { return _background; }
            set {
                _background = value;
                RaisePropertyChanged("Background");
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public int IdTag { get; set; }
    }
}
