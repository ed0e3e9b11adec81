namespace Microsoft.HelpViewerKeywordIndex
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Web;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.Xml.XPath;

    /// <summary>
    /// Interaction logic for HelpViewerKeywordIndex.xaml
    /// </summary>
    public partial class HelpViewerKeywordIndex : UserControl
    {
        /// <summary>
        /// Help API interface
        /// </summary>
        private HelpApiShim api = new HelpApiShim();

        /// <summary>
        /// Background thread for completing await list
        /// </summary>
        private Thread updater;

        /// <summary>
        /// Store if URL should be embedded
        /// </summary>
        private bool hideToc;

        /// <summary>
        /// Store if embedded or not
        /// </summary>
        private string browser = "";

        /// <summary>
        /// The default conent to show when tool window opens
        /// </summary>
        private string defaultIndexQueryText = "A";

        /// <summary>
        /// The user configuration file location
        /// </summary>
        private string userConfigFile = "userSettings.dat";

        /// <summary>
        /// Application Isolated storage object
        /// </summary>
        private IsolatedStorageFile isoStore = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
        /// <summary>
        /// Initializes a new instance of the HelpViewerKeywordIndex class.
        /// </summary>
        public HelpViewerKeywordIndex()
        {
            // Must run before anything below, since the settings code sets the radio buttons and
            // check box it creates.
            this.InitializeComponent();

            // default to letter A
            indexDispatch(defaultIndexQueryText);
            
            // Read settings file
            // The file holds two lines: the browser string, then the hideToc bool; with no file
            // the default browser is chosen and the TOC box cleared.
            if (isoStore.FileExists(userConfigFile))
            {
                
                StreamReader reader = new StreamReader(new IsolatedStorageFileStream(userConfigFile, FileMode.Open, isoStore));
                browser = reader.ReadLine();
                // Convert.ToBoolean returns false for a null line, so a one-line file means the
                // TOC is shown.
                hideToc = Convert.ToBoolean(reader.ReadLine());
                reader.Close();

                // Set check boxes
                if (browser == "default")
                {
                    // Checking rb1 fires rb1_Checked, which disables chkTOC; nothing is written
                    // back because the button has no focus here.
                    rb1.IsChecked = true;
                    chkTOC.IsChecked = false;
                }
                else
                {
                    rb2.IsChecked = true;
                    // See if we hide the toc
                    if (hideToc == true)
                    {
                        chkTOC.IsChecked = false;
                    }
                    else
                    {
                        chkTOC.IsChecked = true;
                    }
                }
            }
            else
            {
                rb1.IsChecked = true;
                chkTOC.IsChecked = false;
            }
           
            // Loads the root TOC nodes synchronously, so opening the window waits on the help
            // agent.
            this.DataContext = rootNodes();
            
        }

        /// <summary>
        /// An ICommand whose CanExecute is always true; CanExecuteChanged is never raised.
        /// </summary>
        public class SimpleDelegateCommand : ICommand
        {
            private Action<Object> _executeDelegate;

            public ModifierKeys GestureModifier
            { get; set; }

            public MouseAction MouseGesture
            { get; set; }

            public SimpleDelegateCommand(Action<Object> executeDelegate)
            {
                _executeDelegate = executeDelegate;
            }

            // Execute and CanExecute method are from ICommand
            public void Execute(Object parameter)
            {
                _executeDelegate(parameter);
            }

            public bool CanExecute(Object parameter)
            {
                return true; // since our input navigation commands should be always available
            }
            #region ICommand

            public event System.EventHandler CanExecuteChanged;
            #endregion
        }


        /// <summary>
        /// Get the root nodes
        /// </summary>
        /// <returns>Root node in a RootNodeViewModel object</returns>
        private RootNodeViewModel rootNodes()
        {
            try
            {
                // On any exception the shim is rebuilt once and the call retried; a second failure
                // is thrown out of the constructor.
                return new RootNodeViewModel(api.GetRootTocNodes());
            }
            catch (Exception)
            {
                // Do this in case we get an exception from off/online changes, just restart and try again
                api = new HelpApiShim();

                return new RootNodeViewModel(api.GetRootTocNodes());
            }
            

        }

        /// <summary>
        /// Used to ensure that a user hasn't typed in a new thing before we can get back the results.  If they have, kill the
        /// query thread we have going and start a new one.
        /// </summary>
        /// <param name="sender">The new string to use for the search</param>
        private void indexDispatch(object sender)
        {
            // Each new query aborts the previous worker, so only the latest input reaches the list
            // box.
            if (updater != null)
            {
                // Stop any in progress threads if we got new input
                updater.Abort();
            }

            // IsBackground keeps a pending lookup from holding the process open at shutdown.
            updater = new Thread(UpdateThread) { IsBackground = true };
            updater.Start(sender);
        }

        /// <summary>
        /// Catch when something is typed in the search box
        /// </summary>
        /// <param name="sender">Sender of event</param>
        /// <param name="e">event args</param>
        private void indexText_TextChanged(object sender, TextChangedEventArgs e)
        {    
            // Whitespace-only input falls back to the default query "A" rather than sending an
            // empty keyword.
            string text = indexText.Text.Trim();

            if (!String.IsNullOrEmpty(text))
            {
                indexDispatch(text);
            }
            else {
                indexDispatch(defaultIndexQueryText);
            }
          
        }

        /// <summary>
        /// A/sync thread to populate the list box with new contents
        /// </summary>
        /// <param name="searchTextObject">text of what's to be searched on</param>
        private void UpdateThread(object searchTextObject)
        {
            // Only WebException is caught; the ThreadAbortException from indexDispatch ends the
            // thread without updating the list.
            try
            {
                // Sleep this thread, it'll be aborted if any new input is received
                Thread.Sleep(10);
                
                // Grab the query string
                string searchText = searchTextObject as string;

                // Controls are touched only inside Dispatcher.Invoke because this runs off the UI
                // thread.

                // Get updated list from the help api
                ObservableCollection<KwdItem> newList = api.GetKeywordItems(searchText);

                // Display it, overwriting what was in here before
                Dispatcher.Invoke(new bindListDelegate(() => 
                 { 
                     txtExceptionDetails.Text="";
                     txtExceptionDetails.Visibility=Visibility.Hidden;

                     listBox1.ItemsSource = newList; 

                 }));
            }

            catch (WebException ex)
            {
                Dispatcher.Invoke(new bindListDelegate(() => { 
                    txtExceptionDetails.Text = ex.Message + ":  Help Agent unavailable, attempting to restart";
                    txtExceptionDetails.Visibility = Visibility.Visible;
                    listBox1.ItemsSource = null;
                    // Replacing the shim restarts the help agent and refreshes the static session
                    // URL for later calls.
                    api = new HelpApiShim();

                }));
            }
        }

        /// <summary>
        /// Item selected in the index search box (left hand box)
        /// </summary>
        /// <param name="sender">Object that triggered event</param>
        /// <param name="e">Routed Event arguments</param>
        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Fires also when the selection is cleared, for example when ItemsSource is reset;
            // nothing to navigate then.
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            try
            {
                txtExceptionDetails.Text = "";
                txtExceptionDetails.Visibility = Visibility.Hidden;
                KwdItem kw = e.AddedItems[0] as KwdItem;

                // Topic items, including those inserted by disambiguation below, navigate
                // directly.
                if (kw.IsTopic)
                {
                    this.api.NavigateTopic(kw, this.browser, this.hideToc);
                }
                else
                {

                    IXPathNavigable topicXpath = api.GetTopicXpathForKeyword(kw);  

                    if (topicXpath == null)
                    {
                        return;
                    }

                    XPathNavigator nav = topicXpath.CreateNavigator();
                    XPathNodeIterator itr = nav.Select("/keywords/topic");
                    // Moves to the first topic, where the loop below and the else branch start.
                    itr.MoveNext();

                    // Better handle disambiguation, use the items already in the list box, just add new entries
                    if (kw.Disambiguated != true)
                    {
                        // Entries are inserted at SelectedIndex + 1 each time, so they appear
                        // beneath the keyword in reverse document order.
                        if (itr.Count > 1)
                        {
                            // Loop over the nodes, add it to the list for them to navigate
                            do
                            {
                                KwdItem newKwd = new KwdItem();
                                newKwd.Version = itr.Current.GetAttribute("topicversion", nav.NamespaceURI);
                                newKwd.Id = itr.Current.GetAttribute("id", nav.NamespaceURI);
                                newKwd.Locale = itr.Current.GetAttribute("topiclocale", nav.NamespaceURI);
                                string entryName = "    -" + HttpUtility.HtmlDecode(itr.Current.GetAttribute("title", nav.NamespaceURI));
                                // Known topic versions get a readable suffix; other values leave
                                // the title unchanged.
                                switch (newKwd.Version)
                                {
                                    case "90":
                                        entryName += " - .NET 3.5";
                                       break;
                                    case "100":
                                        entryName += " - .NET 4";
                                        break;
                                    case "95":
                                        entryName += " - Silverlight";
                                        break;
                                    default:                                        
                                        break;
                                }
                                
                                newKwd.Name = entryName;
                                newKwd.IsTopic = true;
                   
                                ObservableCollection<KwdItem> source = listBox1.ItemsSource as ObservableCollection<KwdItem>;
                                source.Insert(listBox1.SelectedIndex + 1, newKwd);
                                
                                
                                // Marks the keyword so a second selection does not insert the same
                                // entries again.
                                kw.Disambiguated = true;
                            } while (itr.MoveNext());
                        }
                        else
                        {
                            KwdItem newKwd = new KwdItem();
                            newKwd.Name = itr.Current.GetAttribute("name", nav.NamespaceURI);
                            newKwd.Id = itr.Current.GetAttribute("id", nav.NamespaceURI);
                            newKwd.Version = itr.Current.GetAttribute("topicversion", nav.NamespaceURI);
                            newKwd.Locale = itr.Current.GetAttribute("topiclocale", nav.NamespaceURI);
                            newKwd.IsTopic = true;
                            api.NavigateTopic(newKwd, browser, hideToc); 
                        }
             
                    }
                }
            }
            catch (WebException ex)
            {

                txtExceptionDetails.Text = ex.Message + ":  Help Agent unavailable, attempting to restart";
                txtExceptionDetails.Visibility = Visibility.Visible;
                listBox1.ItemsSource = null;
                api = new HelpApiShim();
            }
 
        }


        /// <summary>
        /// Remember the radio button selection
        /// </summary>
        /// <param name="sender">The object that triggered this event</param>
        /// <param name="e">Routed event arguments</param>
        private void rb1_Checked(object sender, RoutedEventArgs e)
        {

            // The default browser ignores the TOC option, so the check box is disabled; it may be
            // null while InitializeComponent runs.
            this.browser = "default";
            if (this.chkTOC != null)
                this.chkTOC.IsEnabled = false;
            
            // Saved only when the user acted; programmatic checks from the constructor leave the
            // control unfocused.
            if (rb1.IsFocused)
            {
                this.writeUserSettings();
            }
        }

        /// <summary>
        /// Remember the radio button selection
        /// </summary>
        /// <param name="sender">The object that triggered this event</param>
        /// <param name="e">Routed event arguments</param>
        private void rb2_Checked(object sender, RoutedEventArgs e)
        {
            this.browser = "IDE";
            this.chkTOC.IsEnabled = true;

            if (rb2.IsFocused)
            {
                this.writeUserSettings();
            }
            
        }

        /// <summary>
        /// Remember the radio button selection
        /// </summary>
        /// <param name="sender">The object that triggered this event</param>
        /// <param name="e">Routed event arguments</param>
        private void chkTOC_Checked(object sender, RoutedEventArgs e)
        {
            // The box means "show TOC", so checking it clears hideToc.
            this.hideToc = false;

            if (chkTOC.IsFocused)
            {
                this.writeUserSettings();
            }
        }

        /// <summary>
        /// Remember the radio button selection
        /// </summary>
        /// <param name="sender">The object that triggered this event</param>
        /// <param name="e">Routed event arguments</param>
        private void chkTOC_Unchecked(object sender, RoutedEventArgs e)
        {
            this.hideToc = true;
            
            if (chkTOC.IsFocused)
            {
                this.writeUserSettings();
            }
        }


        /// <summary>
        /// Catch the user hitting enter in the keyword list box
        /// </summary>
        /// <param name="sender">Object that triggered this event</param>
        /// <param name="e">Key event arguments</param>
        private void indexText_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Enter selects the first entry, which raises SelectionChanged and navigates as a
            // click would.
            if (e.Key == Key.Return)
            {
                // Only fire if there is something in the list
                if (this.listBox1.Items.Count > 0)
                {
                    // Do the same thing as if they clicked
                    listBox1.SelectedItem = listBox1.Items[0];
                }
   
            }
        }

        /// <summary>
        /// Catch the user hitting enter in the search box
        /// </summary>
        /// <param name="sender">Object triggering this event</param>
        /// <param name="e">Key event arguments</param>
        private void searchText_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // If key is enter - search
            if (e.Key == Key.Return && searchText.Text != "")
            {
                this.executeSearch(searchText.Text);
            }
            

        }

        /// <summary>
        /// No real way to tell if a TocNodeViewModel was returned, but we don't need to worry about anything else getting thrown
        /// so just move on and navigate.
        /// </summary>
        /// <param name="sender">Object that triggered this event</param>
        /// <param name="e">Routed event arguments</param>
        private void tocTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
           
               // Null when the new item is not a TocNodeViewModel; NavigateTopic ignores null.
               TocNodeViewModel tovm = e.NewValue as TocNodeViewModel;
                // Navigation is deferred to background priority, so a WebException is caught there.
                Dispatcher.BeginInvoke(new bindListDelegate(() =>
                 {
                    try
                    {
                        api.NavigateTopic(tovm, this.browser, this.hideToc);
                    }
                    catch (WebException ex)
                    {
                        txtExceptionDetails.Text = ex.Message + ":  Help Agent unavailable, attempting to restart";
                        txtExceptionDetails.Visibility = Visibility.Visible;
                        api = new HelpApiShim();
                    }
                 }), DispatcherPriority.Background);
                
        }

        /// <summary>
        /// Catch this events and call the NavigateSearchTerm method to pop up help window
        /// </summary>
        /// <param name="sender">The object that triggered this event</param>
        /// <param name="e">Routed event arguments</param>
        private void searchButton_Click(object sender, RoutedEventArgs e)
        {
            if (searchText.Text != "")
            {
                this.executeSearch(searchText.Text);
            }
        }

        /// <summary>
        /// Either way call the help API to do the search
        /// </summary>
        /// <param name="searchText">Search string to pass in as the query</param>
        private void executeSearch(string searchText)
        {
            try
            {
                api.NavigateSearchTerm(searchText, this.browser);
            }
            catch (WebException ex)
            {
                txtExceptionDetails.Text = ex.Message + ":  Help Agent unavailable, attempting to restart";
                txtExceptionDetails.Visibility = Visibility.Visible;
                api = new HelpApiShim();

            }
        }


        /// <summary>
        /// Write the use setting config file
        /// </summary>
        private void writeUserSettings()
        {
            // FileMode.Create truncates; the line order must match what the constructor reads.
            IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(userConfigFile, FileMode.Create, isoStore);
            StreamWriter writer = new StreamWriter(fileStream);
            writer.WriteLine(this.browser);
            writer.WriteLine(this.hideToc);
            writer.Flush();
            writer.Close();
            fileStream.Close();
        }

        /// <summary>
        /// Parameterless delegate used to marshal work onto the Dispatcher.
        /// </summary>
        private delegate void bindListDelegate();
    }
}
