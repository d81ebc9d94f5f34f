/*
 * Commutes licenses from license servers for a chosen number of days, by units or by tokens, and
 * returns them. The constructor drives startup: AppInitializer creates the Commuter wrapper and
 * the collections, the server tree is built from configured and saved server names, licenses left
 * pending in an XML file are retried, and the licenses already commuted are loaded. The view's
 * commands reach PerformCommute, PerformUnCommute and PerformUnCommuteAll, which go through
 * GetCommutingLicenses, CommuteLicenses and UncommuteLicenses to the Commuter and keep the tree in
 * step through UpdateLicenseTree and PopulateCommutedLicenses. Selection changes feed
 * GetTotalSlectedTokens to set the token limits, role limits come from a remote security service,
 * and Exit saves user-added servers and recent commutes before shutting down.
 */
using BelneLia.SLM.SLMCommute.HtmlHelp;
using BelneLia.SLM.SLMCommute.Log;
using BelneLia.SLM.SLMCommute.Model;
using BelneLia.SLM.SLMCommute.View;
using BelneLia.SLM.SLMComSecurity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using System.ServiceModel;

namespace BelneLia.SLM.SLMCommute.ViewModel
{
	public class LicenseTreeViewModel : ViewModelBase
	{
		#region Constants
		/// <summary>
		/// Name looked up both as a registry value and as an environment variable by
		/// CheckNumDaysToCommute; the registry wins when it holds a non-empty value.
		/// </summary>
		const string strMAXCOMMUTERDAYS = "AEAMAXCOMMUTERDAYS";
		/// <summary>
		/// Fallback day limit when neither the registry nor the environment supplies one, and the
		/// starting value of _maxCommuterDay; PerformSelectLicense also passes it as the day limit
		/// on every selection unless a matching license version lowers it.
		/// </summary>
		const int gDefaultCommuterDays = 1827; // 5 years
		/// <summary>
		/// Compared with License.LicenseVersion in GetTotalSlectedTokens; any selected license
		/// whose version equals it sets the reported day limit to 30.
		/// </summary>
		const int VLS_LICENSE_VERSION_700 = 0x07000000;
		#endregion

		#region Fields
		/// <summary>
		/// Splash COM object used only while the constructor runs; the constructor's finally block
		/// hides it, releases it and sets it to null.
		/// </summary>
		Interop.AspenSplash.SplashWindow _aspenSplash;
		/// <summary>
		/// Error dialog COM object created in AppInitializer, recreated by CommuteLicenses when
		/// null and released in Exit; CommuteLicenses shows each failed server group's message
		/// through it.
		/// </summary>
		Interop.SLMErrorDialogLib.SLMCommonErrorDialogObject _slmCommonErrorDlg;
		BelneLia.SLM.SLMCommute.HtmlHelp.HtmlHelp slmHtmlHelp = new BelneLia.SLM.SLMCommute.HtmlHelp.HtmlHelp();
		/// <summary>
		/// Tree roots bound by the view: one ServerViewModel per server, each holding buckets,
		/// products and license view models that UpdateLicenseTree searches.
		/// </summary>
		private ObservableCollectionEx<ServerViewModel> _serverCollection = new ObservableCollectionEx<ServerViewModel>();
		/// <summary>
		/// Server names from the local configuration, set in the constructor; these servers cannot
		/// be removed and are left out of the server list that Exit saves.
		/// </summary>
		string[] _configserver;
		Commuter _commuter;
		/// <summary>
		/// Model list behind ServerCollection; RefreshServers rebuilds it from the view models
		/// before any code that reads the Server objects.
		/// </summary>
		List<Server> _servers;
		List<License> _licByProduct;
		/// <summary>
		/// Commuted entries whose names contain the token, pool or suite markers;
		/// AddCommutedLicenseCollection routes them here instead of into
		/// _commutedLicenseCollection, and while any exist new commutes are blocked.
		/// </summary>
		private ObservableCollectionEx<LicenseViewModel> _commutedSuitesOrTokensCollection;
		private ObservableCollectionEx<LicenseViewModel> _commutedLicenseCollection;
		/// <summary>
		/// Licenses from the last successful commute, offered for recommuting; filled by
		/// PerformCommute, loaded from XML at startup and saved by Exit.
		/// </summary>
		private ObservableCollectionEx<LicenseViewModel> _recentCommutedLicenseCollection;
		int _minTokenToCommute;
		bool needRecommuteAll;
		int _maxCommuterDay = gDefaultCommuterDays;
		public bool _canCommuteByToken = true;
		public int TotalTokenToCommute;
		/// <summary>
		/// Passed by reference to GetTotalSlectedTokens, which sets it true when the selection
		/// spans more than one server and bucket pair; CanAdjustToken disables the adjust command
		/// while it is true.
		/// </summary>
		public bool DoCrossServerBucketCommute;
		int _tokensCommuted;
		int _tokenToCommute;
		/// <summary>
		/// Upper token bound; the value 32766 is also the marker PerformSelectLicense tests to
		/// learn that no per-selection maximum was computed.
		/// </summary>
		int _maxTokenToCommute = 32766;
		bool _isCrossBucket;
		bool _isCrossServer;
		int _licensesCommuted;
		/// <summary>
		/// When 1, PerformCommute passes zero days and zero tokens to CommuteLicenses, provided no
		/// token count is set.
		/// </summary>
		int _noLimitCommute;
		/// <summary>
		/// Days requested for a commute; read directly by GetCommutingLicenses, PerformCommute and
		/// GetTotalSlectedTokens, and reset by CheckNumDaysToCommute when out of range.
		/// </summary>
		int _dayToCommute = 1;
		private RelayCommand _performCommuteCommand;
		private RelayCommand _performUnCommuteCommand;
		private RelayCommand _performUnCommuteAllCommand;
		private RelayCommand _getBroadcastServersCommand;
		private RelayCommand _addServerCommand;
		private RelayCommand _removeServerCommand;
		private RelayCommand _helpAboutCommand;
		private RelayCommand _showHelpCommand;
		private RelayCommand exitCommand;
		private RelayCommand _selectLicenseCommand;
		bool canEnable;
		private RelayCommand _performAdjustTokenCommand;
		string _txtAddServer;
		string _txtErrorMsg;
		int _tabCtlrIndex;
		#endregion

		#region Constructor

		/// <summary>
		/// The order of the startup steps matters: AppInitializer must run first because every
		/// later step uses _commuter and the collections it creates, and pending XML licenses are
		/// commuted before PopulateCommutedLicenses so they appear as commuted. An exception after
		/// the splash step is logged by the outer catch and the rest of startup is skipped, leaving
		/// a partly filled tree.
		/// </summary>
		public LicenseTreeViewModel()
		{
			try
			{				
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "ENTER", "VERBOSE");
				try
				{
					// Splash failures are only logged, so startup continues without a splash.
					_aspenSplash = new Interop.AspenSplash.SplashWindow();
					_aspenSplash.SetSplashTimeout(15000);
					_aspenSplash.ShowSplash2("SLM Commute", "BelneLia SLM", "V12", 2001, (short)DateTime.Now.Year, Properties.Resources.Copyright);
					_aspenSplash.SetStatusText("Searching Configured License Server...");
				}
				catch (Exception se)
				{
					Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR:" + se.Message, "ERROR");
				}
				AppInitializer();

				try
				{

					// Only logs whether the host is a virtual machine; the result changes nothing
					// else here.
					if (_commuter.IsVM())
					{
						Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "INFO:The licensing system is to commute a license to a virtual machine.", "INFO");
					}
				}
				catch (Exception e)
				{
					Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR:" + e.Message, "ERROR");
				}

				// Configured names are resolved to addresses so that a saved server entered as an
				// address, or under another name for the same host, is not listed twice.
				_configserver = _commuter.GetConfiguredServers();
				List<string> serverNames = new List<string>();
				serverNames.AddRange(_configserver.ToList());
				List<string> configIps = new List<string>();
				foreach (string server in serverNames)
				{
					configIps.Add(DnsHelper.GetIPAddress(server));
				}
				List<string> savedServers = XmlHelper.LoadServerXML();
				foreach ( string savedServer in savedServers)
				{
					// A saved server is added only when neither its name nor its resolved address
					// matches a configured one. Example: configured 'lic1' and a saved entry
					// holding lic1's address resolve alike, so the saved entry is skipped.
					if (!serverNames.Contains(savedServer) && !configIps.Contains( DnsHelper.GetIPAddress(savedServer)) )
					{
						serverNames.Add(savedServer);
					}
				}
				// Distinct ignores case, so 'LIC1' and 'lic1' give one node; blank names are
				// dropped and the rest are trimmed before a ServerViewModel is built.
				foreach (string name in serverNames.Distinct(StringComparer.OrdinalIgnoreCase))
				{
					if (String.IsNullOrEmpty(name.Trim()) == false)
					{
						ServerViewModel newSv = new ServerViewModel(name.Trim());
						ServerCollection.Add(newSv);
					}
				}

				// Retries licenses that a previous run left in the pending XML file; it must
				// precede PopulateCommutedLicenses so the retried licenses are listed.
				ProcessLicensesFromXML();
				try
				{
					_aspenSplash.SetStatusText("Detecting Commuted Licenses...");
				}
				catch (Exception e)
				{
					Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR:" + e.Message, "ERROR");
				}
				
				PopulateCommutedLicenses();

				// The collection is still the empty one from AppInitializer at this point, so the
				// saved recent list replaces it.
				if (_recentCommutedLicenseCollection.Count() == 0)
				{
					_recentCommutedLicenseCollection = XmlHelper.DeserializeRecentCommutedFromXML();
				}
				
				// Startup warning only; CanPerformCommute is what actually blocks new commutes
				// while suite or token entries exist.
				if (AlreadyHaveSuitesOrTokens())
				{
					_aspenSplash.HideSplash();
					MessageBox.Show("SLM Commute has detected either Token or Suite commuted licenses. You must return all licenses before you can commute any others. \r\nPlease click Return All button.", "SLM Commute", MessageBoxButton.OK, MessageBoxImage.Asterisk,
						MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR" + e.Message, "ERROR");
			}
			finally
			{
				// Runs even when startup failed, so the splash never outlives the constructor and
				// its COM reference is released.
				if (_aspenSplash != null)
				{
					_aspenSplash.HideSplash();
					Marshal.ReleaseComObject(_aspenSplash);
					_aspenSplash = null;
				}
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "EXIT", "VERBOSE");
			}
		}


		/// <summary>
		/// Everything is in one try block, so a failure stops at that step and leaves the later
		/// fields null; the constructor carries on regardless.
		/// </summary>
		public void AppInitializer()
		{
			try
			{
                _commuter = new Commuter();              
				Servers = new List<Server>();
				_commutedLicenseCollection = new ObservableCollectionEx<LicenseViewModel>();
				_commutedSuitesOrTokensCollection = new ObservableCollectionEx<LicenseViewModel>();
				_recentCommutedLicenseCollection = new ObservableCollectionEx<LicenseViewModel>();
				
				_slmCommonErrorDlg = new Interop.SLMErrorDialogLib.SLMCommonErrorDialogObject();
				_slmCommonErrorDlg.InformationFlag = 1;
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR:" + e.Message, "ERROR");
			}
		}
		/// <summary>
		/// Closes the help window through PerformCloseHelp when the object is collected.
		/// </summary>
		~LicenseTreeViewModel()
		{
			PerformCloseHelp();
		}
		#endregion

		#region Methods

		/// <summary>
		/// GetConfiguredServerNameFromIP
		/// </summary>
		/// <param name="ipAddr"></param>
		/// <returns></returns>
		private string GetConfiguredServerNameFromIP(string ipAddr)
		{
			// Maps an address reported for a commuted license back to the server name the user
			// sees, by comparing machine names. Example: an address whose machine name is 'HOSTA'
			// and a listed server 'hosta.corp' that also yields 'HOSTA' return 'hosta.corp'; with
			// no match the input comes back unchanged.
			string computerName = DnsHelper.GetServerMachineName(ipAddr);
			string ret = ipAddr;
			foreach (Server s in Servers)
			{
				if (string.Equals(DnsHelper.GetServerMachineName(s.ServerName), computerName, StringComparison.OrdinalIgnoreCase))
				{
					ret = s.ServerName;
					break;
				}
			}
			return ret;
		}

		/// <summary>
		/// PopulateCommutedLicenses
		/// </summary>
		private void PopulateCommutedLicenses()
		{
			// The counters and both commuted lists are cleared first, so each call rebuilds them
			// from what the commuter reports rather than adding to old values.
			TokensCommuted = 0;
			LicensesCommuted = 0;
			_commutedLicenseCollection.Clear();
			_commutedSuitesOrTokensCollection.Clear();

			try
			{
				Mouse.OverrideCursor = Cursors.Wait;

				// Flattens the commuted data into single licenses across all buckets; each license
				// is renamed to the visible server name before its view model is built, so the
				// tree search and duplicate checks compare like names.
				foreach (License lic in _commuter.GetCommutedLicenses().SelectMany(data => data.Buckets.SelectMany(b => b.Licenses)))
				{
					lic.IssuingServer = GetConfiguredServerNameFromIP(lic.IssuingServer);
					var newLics = new LicenseViewModel(lic);
					AddCommutedLicenseCollection(newLics);
					// Marks the matching tree nodes as commuted and unavailable.
					UpdateLicenseTree(newLics, false, false);
					// Units of token and pool licenses count toward TokensCommuted and all others
					// toward LicensesCommuted. Example: a token license with UnitReqd '10' and a
					// plain one with '2' give 10 and 2. This name test differs from
					// AddCommutedLicenseCollection's, so a suite license is counted here as a
					// license. A non-numeric UnitReqd throws, and the catch leaves the totals
					// partly summed.
					if (newLics.Name.Contains("AEA__Token") || newLics.Name.Contains("SLM_Pool") || newLics.Name.Contains("AET_Token"))
					{
						TokensCommuted += Int32.Parse(lic.UnitReqd);
					}
					else
					{
						LicensesCommuted += Int32.Parse(lic.UnitReqd);						
					}
				}

				// After a rebuild the token request is reset to 0 and token commuting is
				// re-enabled, so a stale count is not reused.
				TokenToCommute = 0;
				CanCommuteByToken = true;
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "EXIT", "VERBOSE");
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR" + e.Message, "ERROR");
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}
        
		/// <summary>
		/// AlreadyHaveSuitesOrTokens
		/// </summary>
		/// <returns></returns>
		private bool AlreadyHaveSuitesOrTokens()
		{
			// True only when a suite or token entry's name equals one of the three names exactly;
			// the collection itself was filled by substring tests in AddCommutedLicenseCollection.
			IEnumerable<string> licNames = _commutedSuitesOrTokensCollection.Select(data => data.Name);

			if (licNames.Contains("AEA__Token") || licNames.Contains("SLM_Pool")
				|| licNames.Contains("SLM_Suite"))
				return true;

			return false;
		}

		/// <summary>
		/// UpdateLicenseTree
		/// </summary>
		/// <param name="lv"></param>
		/// <param name="available"></param>
		public void UpdateLicenseTree(LicenseViewModel lv, bool available, bool selection = false)
		{
			// Finds every tree node with the same server, bucket and license name, whether it sits
			// directly under a bucket or under a product. Servers are compared by resolved address
			// when lv.ServerName is an address and by machine name otherwise, so two spellings
			// that yield the same machine name match.
			List<LicenseViewModel> views = new List<LicenseViewModel>();
			if (DnsHelper.IsValidIPAddress(lv.ServerName))
			{
				var q = from b in ServerCollection
						from l in b.BucketCollection
						from lc in l.LicenseCollection
						where DnsHelper.GetIPAddress(lc.ServerName) == DnsHelper.GetIPAddress(lv.ServerName)
                            && lc.BucketName == lv.BucketName
						&& lc.Name == lv.Name
						select lc;

				var q1 = from b in ServerCollection
						 from l in b.BucketCollection
						 from p in l.ProductCollection
						 from lc in p.LicenseCollection
						 where DnsHelper.GetIPAddress(lc.ServerName) == DnsHelper.GetIPAddress(lv.ServerName)
                             && lc.BucketName == lv.BucketName
						 && lc.Name == lv.Name
						 select lc;
				views.AddRange(q);
				views.AddRange(q1);
			}
			else
			{
				var q = from b in ServerCollection
						from l in b.BucketCollection
						from lc in l.LicenseCollection
						where DnsHelper.GetServerMachineName(lc.ServerName) == DnsHelper.GetServerMachineName(lv.ServerName)
                            && lc.BucketName == lv.BucketName
						&& lc.Name == lv.Name
						select lc;

				var q1 = from b in ServerCollection
						 from l in b.BucketCollection
						 from p in l.ProductCollection
						 from lc in p.LicenseCollection
						 where DnsHelper.GetServerMachineName(lc.ServerName) == DnsHelper.GetServerMachineName(lv.ServerName)
                             && lc.BucketName == lv.BucketName
						 && lc.Name == lv.Name
						 select lc;
				views.AddRange(q);
				views.AddRange(q1);
			}

			// Each node gets one of three outcomes. With available false and selection true it
			// becomes checked and stays available with lv's units, as a pending selection. With
			// available true it goes back to uncommuted, unchecked and one unit. Otherwise it
			// becomes commuted, selected, checked and unavailable with lv's units. The first test
			// reads as !available & (selection == true), because == binds tighter than &.
			foreach (LicenseViewModel l in views)
			{
				if (!available & selection == true)
				{
					l.Unit = lv.Unit;
					l.IsChecked = true;
					l.IsAvailable = true;
				}
				else if (available == true)
				{
					l.SetToUncommuted();
					l.IsChecked = false;
					l.IsAvailable = true;
					l.Unit = "1";
				}
				else
				{
					l.Unit = lv.Unit;
					l.SetToCommuted();
					l.IsSelected = true;
					l.IsChecked = true;
					l.IsAvailable = false;
				}
			}
			ServerCollection = ServerCollection;
		}

		/// <summary>
		/// Property TxtAddServer
		/// </summary>
		public string TxtAddServer
		{
			get { return _txtAddServer; }
			set
			{
				// The setters here raise PropertyChanged only when the value actually changes, so
				// equal writes do not refresh bindings; NeedRecommuteAll and CanEnable raise on
				// every write.
				if (!string.Equals(_txtAddServer, value))
				{
					_txtAddServer = value;
					RaisePropertyChanged("TxtAddServer");
				}
			}

		}

		/// <summary>
		/// Property TabCtlrIndex
		/// </summary>
		public int TabCtlrIndex
		{
			get { return _tabCtlrIndex; }
			set
			{
				if (value != _tabCtlrIndex)
				{
					_tabCtlrIndex = value;
					RaisePropertyChanged("TabCtlrIndex");
				}
			}
		}

		/// <summary>
		/// Property TxtErrorMsg
		/// </summary>
		public string TxtErrorMsg
		{
			get { return _txtErrorMsg; }
			set
			{
				if (!string.Equals(_txtErrorMsg, value))
				{
					_txtErrorMsg = value;
					RaisePropertyChanged("TxtErrorMsg");
				}
			}
		}

		/// <summary>
		/// Property DayToCommute
		/// </summary>
		public int DayToCommute
		{
			get { return _dayToCommute; }
			set
			{
				if (_dayToCommute != value)
				{
					_dayToCommute = value;
					RaisePropertyChanged(() => DayToCommute);
				}
			}
		}

		/// <summary>
		/// Property MaxCommuterDay
		/// </summary>
		public int MaxCommuterDay
		{
			get { return _maxCommuterDay; }
			set
			{
				if (_maxCommuterDay != value)
				{
					_maxCommuterDay = value;
					RaisePropertyChanged(() => MaxCommuterDay);
				}
			}
		}
		///// <summary>
		///// Property TokenToCommute
		///// </summary>
		public int TokenToCommute
		{
			get { return _tokenToCommute; }
			set
			{
				// Token count sent with a commute; PerformCommute uses a non-zero value to choose
				// the token form of CommuteLicenses.
				if (_tokenToCommute != value)
				{
					_tokenToCommute = value;
					RaisePropertyChanged(() => TokenToCommute);
				}
			}
		}


		///// <summary>
		///// Property MinTokenToCommute
		///// </summary>
		public int MinTokenToCommute
		{
			get { return _minTokenToCommute; }
			set
			{
				if (_minTokenToCommute != value)
				{
					_minTokenToCommute = value;
					RaisePropertyChanged(() => MinTokenToCommute);
				}
			}
		}
		///// <summary>
		///// Property MaxTokenToCommute
		///// </summary>
		public int MaxTokenToCommute
		{
			get { return _maxTokenToCommute; }
			set
			{
				if (_maxTokenToCommute != value)
				{
					_maxTokenToCommute = value;
					RaisePropertyChanged(() => MaxTokenToCommute);
				}
			}
		}

		/// <summary>
		/// Property TokensCommuted
		/// </summary>
		public int TokensCommuted
		{
			get { return _tokensCommuted; }
			set
			{
				if (_tokensCommuted != value)
				{
					_tokensCommuted = value;
					RaisePropertyChanged(() => TokensCommuted);
				}
			}
		}

		/// <summary>
		/// Property IsCrossBucket
		/// </summary>
		public bool IsCrossBucket
		{
			get { return _isCrossBucket; }
			set
			{
				if (_isCrossBucket != value)
				{
					_isCrossBucket = value;
					RaisePropertyChanged(() => IsCrossBucket);
				}
			}
		}

		/// <summary>
		/// Property IsCrossServer
		/// </summary>
		public bool IsCrossServer
		{
			get { return _isCrossServer; }
			set
			{
				if (_isCrossServer != value)
				{
					_isCrossServer = value;
					RaisePropertyChanged(() => IsCrossServer);
				}
			}
		}

		/// <summary>
		/// Property LicensesCommuted
		/// </summary>
		public int LicensesCommuted
		{
			get { return _licensesCommuted; }
			set
			{
				if (_licensesCommuted != value)
				{
					_licensesCommuted = value;
					RaisePropertyChanged(() => LicensesCommuted);
				}
			}
		}
		public int NoLimitCommute
		{
			get { return _noLimitCommute; }
			set
			{
				if (_noLimitCommute != value)
				{
					_noLimitCommute = value;
					RaisePropertyChanged(() => NoLimitCommute);
				}
			}
		}
		public bool NeedRecommuteAll
		{
			get { return needRecommuteAll; }
			set
			{
				// Raises the notification on every assignment, even when the value is unchanged.
				needRecommuteAll = value;
				RaisePropertyChanged(() => NeedRecommuteAll);
			}
		}

		private string _singleServer;
		
		/// <summary>
		/// Property Server
		/// </summary>
		public string SingleServer
		{
			get { return _singleServer; }
			set
			{
				// Plain storage with no change notification.
				this._singleServer = value;
			}
		}

		/// <summary>
		/// Property Servers
		/// </summary>
		private List<Server> Servers
		{
			get { return _servers; }
			set
			{
				// Nothing binds to this list, so no notification is raised when it is replaced.
				if (Object.ReferenceEquals(_servers, value) != true)
				{
					_servers = value;
				}
			}
		}

		/// <summary>
		/// Property LicByProduct
		/// </summary>
		private List<License> LicByProduct
		{
			get { return _licByProduct; }
			set
			{
				if (Object.ReferenceEquals(_licByProduct, value) != true)
				{
					_licByProduct = value;
				}
			}
		}

		/// <summary>
		/// Property ServerCollection
		/// </summary>
		public ObservableCollectionEx<ServerViewModel> ServerCollection
		{
			get { return _serverCollection; }
			set
			{
				if (Object.ReferenceEquals(_serverCollection, value) != true)
				{
					// Replacing the collection raises no notification, so the code adds and
					// removes items on the existing instance instead.
					_serverCollection = value;
				}
			}
		}

		/// <summary>
		/// Property CommutedLicenseCollection
		/// </summary>
		public ObservableCollectionEx<LicenseViewModel> CommutedLicenseCollection
		{
			get { return _commutedLicenseCollection; }
			set
			{
				if (Object.ReferenceEquals(_commutedLicenseCollection, value) != true)
				{
					_commutedLicenseCollection = value;
				}
			}
		}

		/// <summary>
		/// Property RecentCommutedLicenseCollection
		/// </summary>
		public ObservableCollectionEx<LicenseViewModel> RecentCommutedLicenseCollection
		{
			get { return _recentCommutedLicenseCollection; }
			set
			{
				if (Object.ReferenceEquals(_recentCommutedLicenseCollection, value) != true)
				{
					_recentCommutedLicenseCollection = value;
				}
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="servers">A View from one or more expedition Lic Servers
		/// The models are encapulsated which gives us the opportunity to dynamically add ,edit and delete etc</param>
		public LicenseTreeViewModel(List<Server> servers)
		{
			ServerCollection = new ObservableCollectionEx<ServerViewModel>();
			foreach (Server s in servers)
			{
				ServerCollection.Add(new ServerViewModel(s));
			}
		}

		/// <summary>
		/// ExpandServerView
		/// </summary>
		/// <param name="sv"></param>
		private void ExpandServerView(ServerViewModel sv)
		{
			// Opens a server node, each of its buckets and each license directly under a bucket;
			// licenses under products are not expanded.
			sv.IsExpanded = true;
			foreach (BucketViewModel b in sv.BucketCollection)
			{
				b.IsExpanded = true;
				foreach (LicenseViewModel l in b.LicenseCollection)
				{
					l.IsExpanded = true;
				}
			}
		}

		/// <summary>
		/// RefreshServers
		/// </summary>
		void RefreshServers()
		{
			// Rebuilds Servers in place from the view models, so the model list matches what the
			// user sees, including additions and removals.
			if (Servers.Count() > 0)
			{
				Servers.Clear();
			}
			foreach (ServerViewModel sv in ServerCollection)
			{
				Servers.Add(sv.Server);
			}
		}

		/// <summary>
		/// /Returns all Selected Commuting licenses in a list
		/// </summary>
		/// <returns></returns>
		public List<License> GetCommutingLicensesFromLicenseView(List<LicenseViewModel> licViews, int dayToCommute)
		{
			// Each license is dated from now until dayToCommute days later. Example: dayToCommute
			// 30 at noon on day 1 gives an expiry at noon on day 31.
			List<License> licList = new List<License>();
			License lic;

			foreach (LicenseViewModel l in licViews)
			{
				lic = l.License;
				lic.BirthDate = DateTime.Now;
				lic.ExpiryDate = DateTime.Now.AddDays(dayToCommute);
				licList.Add(lic);
			}

			return licList;		
		}

		/// <summary>
		/// GetCommutingLicenses
		/// </summary>
		/// <returns></returns>
		public List<License> GetCommutingLicenses()
		{
			try
			{
				// The Server models are read here, not the view models, so they must be refreshed
				// first.
				RefreshServers();

				// Selected licenses that are not yet commuted are collected both directly under
				// buckets and under products.
				var q = from b in Servers
						from l in b.Buckets
						from lc in l.Licenses
						where lc.IsSelected == true && lc.IsCommuted == false
						select lc;

				var q1 = from b in Servers
						 from p in b.Buckets
						 from l in p.Products
						 from lc in l.Licenses
						 where lc.IsSelected == true && lc.IsCommuted == false
						 select lc;


				List<License> licList = new List<License>();
				licList.AddRange(q);
				licList.AddRange(q1);

				List<License> commutingLic = new List<License>();

				foreach (License l in licList)
				{
					// The duplicate key joins server, bucket and name, e.g. 'lic1'+'bkA'+'Prod'
					// gives 'lic1bkAProd', and the first occurrence wins. Each kept license is
					// dated from now for _dayToCommute days, and its tree nodes are marked as a
					// pending selection.
					string licKey = l.IssuingServer + l.IssuingBucket + l.LicenseName;
					if (!commutingLic.Select(data => data.IssuingServer + data.IssuingBucket + data.LicenseName).Contains(licKey))
					{
						l.BirthDate = DateTime.Now;
						l.ExpiryDate = DateTime.Now.AddDays(_dayToCommute);

						LicenseViewModel lv = new LicenseViewModel(l);
						UpdateLicenseTree(lv, false, true);
						commutingLic.Add(l);
					}
				}
				return commutingLic;
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR" + e.Message, "ERROR");
				// Any failure yields an empty list, which PerformCommute treats as nothing
				// selected unless recommute entries exist.
				return new List<License>();
			}
		}

		/// <summary>
		/// AddCommutedLicenseCollection
		/// </summary>
		/// <param name="l"></param>
		private void AddCommutedLicenseCollection(LicenseViewModel l)
		{
			// Skips a license already in _commutedLicenseCollection by matching the existing
			// entries' ServerName+BucketName+Name against the new license's issuing server and
			// bucket plus its name; only the main list is checked, not the suites or tokens list.
			if (!_commutedLicenseCollection.Select(data => data.ServerName + data.BucketName + data.Name)
				.Contains(l.License.IssuingServer + l.License.IssuingBucket + l.Name))
			{
				// These are substring tests, so any name containing one of the markers goes to the
				// suites or tokens list.
				if (l.Name.Contains("AEA__Token") || l.Name.Contains("SLM_Pool") || l.Name.Contains("SLM_Suite"))
				{
					_commutedSuitesOrTokensCollection.Add(l);
				}
				else
				{
					_commutedLicenseCollection.Add(l);
				}
			}
		}

		/// <summary>
		/// ProcessLicensesFromXML
		/// </summary>
		private void ProcessLicensesFromXML()
		{
			try
			{
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "ENTER", "VERBOSE");

				// Reads back the licenses that CommuteLicenses saved when validation needed
				// administrator rights.
				List<License> licenses = XmlHelper.DeserializeFromXML();

				if (licenses.Count() > 0)
				{
					String str = "";
					foreach (License lic in licenses)
					{
						str += lic.LicenseName;
						str += Environment.NewLine;
					}

					// Without administrator rights nothing is commuted and the file is left as it
					// is, so the next start retries the same list.
					if (!XmlHelper.IsUserAdministrator())
					{
						_aspenSplash.HideSplash();

						MessageBox.Show("SLM Commuter detected the following license(s) must be initialized in administrator mode before running any local request application or checking out a token for normal user:" + Environment.NewLine + Environment.NewLine + str + Environment.NewLine
							+ "Please run the SLM Commute as administrator to initialize the license(s).  You can also run SLM Configuration as administrator to initialize all available licenses.",
							"SLM Commute", MessageBoxButton.OK, MessageBoxImage.Warning);
						return;
					}

					// Group licenses commute by Server
					var query = from lic in licenses
								group lic by lic.IssuingServer into g
								select new { key = g.Key, lics = g };

					List<License> failedLics = new List<License>();
					// Makes one Commute call per issuing server. Each license is initialised first
					// and appended as 'server|name|bucket|0|0|units', comma separated. The days
					// value is the whole-day span of the group's last license: a birth on day 1
					// and an expiry on day 31 give 30.
					foreach (var g in query)
					{
						int iDays = 1;
						string server = g.key.ToString();
						string strLicCommuting = "";
						string strLicGoingCommute = "";
						List<License> lics = new List<License>();
						lics.AddRange(g.lics);
						foreach (License l in lics)
						{
							string errMsg = "";
                            _commuter.InitLicense(l, errMsg);	
							if (errMsg != "")
							{
								Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "EXIT", "VERBOSE");
							}
							strLicCommuting = l.IssuingServer + "|" + l.LicenseName + "|" + l.IssuingBucket + "|0|0|" + l.UnitReqd.ToString();
							strLicGoingCommute = strLicGoingCommute + strLicCommuting + ",";
							iDays = (l.ExpiryDate - l.BirthDate).Days;
						}

						strLicGoingCommute = strLicGoingCommute.TrimEnd(',');

						// A non-empty string from Commute is an error message, and the whole group
						// is then kept for another attempt.
						string err = _commuter.Commute(server, strLicGoingCommute, iDays);

						if (String.Compare(err, "") != 0)
						{
							Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "error=" + err, "ERROR");
							MessageBox.Show(err, "SLM Commute", MessageBoxButton.OK, MessageBoxImage.Error);
							failedLics.AddRange(lics);
						}
					}

					// Licences that could not be commuted stay in the file for the next start.
					if (failedLics.Any())
						XmlHelper.SerializeToXML(failedLics);
					else
						XmlHelper.DeleteXMLFile();
				}

 			}
			catch (Exception e)
			{
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR" + e.Message, "ERROR");
			}
			Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "EXIT", "VERBOSE");
		}

		/// <summary>
		/// PerformCommute
		/// </summary>
		private void PerformCommute()
		{
			// Starts at 0 and is set only by the progress work, so an early return, a failure or
			// an exception leaves the lists as they were.
			int ret = 0;

			Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "ENTER", "VERBOSE");
			try
			{
				// Deferred query: it is evaluated again at each Count and Any below, so it sees
				// the NeedToRecommute values as they are at that moment.
				var recentCommutedLicenseToRecommute = from s in _recentCommutedLicenseCollection
													   where s.NeedToRecommute == true
													   select s;

				// Also marks the selected nodes in the tree and dates the licenses.
				List<License> commutingLics = GetCommutingLicenses();
				
				if (commutingLics.Count() == 0 && recentCommutedLicenseToRecommute.Count() == 0)
				{
				    MessageBox.Show("Please select license(s) to commute. No transactions occurred. ", "SLM Commute", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return;
				}

				// Unit limits are checked only on the fresh selection; recommute entries are added
				// later and skip this test.
				if (CheckUnitsToCommute(commutingLics) == 0)
					return;

				int maxDay = -1;
				int maxToken = -1;
				bool isInRole = false;
				string errMsg = "";
				bool bDayEnforced = false;
				bool bTokenEnforced = false;
				int daysToCommute = _dayToCommute;
				int tokenToCommute = TokenToCommute;

				// When a server reports role security, its limits apply instead of the local
				// registry limit. If both limits are exceeded, one combined message is shown;
				// otherwise the day limit and then the token limit are checked, and with no day
				// limit enforced the registry check still runs. Example: limits of 30 days and 50
				// tokens, both enforced; 45 days with 60 tokens gives the combined message, and 45
				// days with 40 tokens the day message.
				if (IsRoleBasedSecurityEnabled(ref isInRole, ref maxDay, ref bDayEnforced, ref maxToken, ref bTokenEnforced))
				{
					if (isInRole)
					{
						Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "User in the role", "INFO");
						if (bTokenEnforced && tokenToCommute > maxToken)
						{
							if (bDayEnforced && daysToCommute > maxDay)
							{
								errMsg = string.Format("You do not have permission to commute licenses for the requested amount of tokens and for the requested amount of time. You are currently limited to commuting {0} tokens for {1} days.  Please contact your administrator for more details.", maxToken, maxDay);
								MessageBox.Show(errMsg, "SLM Commute", MessageBoxButton.OK, MessageBoxImage.Error);
								Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, errMsg, "ERROR");
								return;
							}
						}
						if (bDayEnforced && daysToCommute > maxDay)
						{
							errMsg = string.Format("You do not have permission to commute licenses for the requested amount of time. You are currently limited to commuting licenses for {0} days. Please contact your administrator for more details.", maxDay);
							MessageBox.Show(errMsg, "SLM Commute", MessageBoxButton.OK, MessageBoxImage.Error);
							Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, errMsg, "ERROR");
							return;
						}
						if (bTokenEnforced && tokenToCommute > maxToken)
						{
							errMsg = string.Format("You do not have permission to commute the requested number of tokens. You are currently limited to commuting {0} tokens. Please contact your administrator for more details.", maxToken);
							MessageBox.Show(errMsg, "SLM Commute", MessageBoxButton.OK, MessageBoxImage.Error);
							Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, errMsg, "ERROR");
							return;
						}
						if (!bDayEnforced && CheckNumDaysToCommute(_dayToCommute) == 0) return;
					}
					else
					{
						Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "User not in the role", "INFO");
						Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "You currently do not have permission to commute licenses.  Contact your administrator for more information", "ERROR");
						MessageBox.Show("You currently do not have permission to commute licenses.  Contact your administrator for more information.", "SLM Commute", MessageBoxButton.OK, MessageBoxImage.Error);
						return;
					}
				}
				else
				{
					if (CheckNumDaysToCommute(_dayToCommute) == 0) return;
				}

				try
				{
					
					// Switches the view to the tab at index 2 before the work starts.
					TabCtlrIndex = 2;

					List<License> recentLics = new List<License>();

					if (recentCommutedLicenseToRecommute.Any())
					{
						foreach (var l in recentCommutedLicenseToRecommute)
						{
							recentLics.Add(l.License);
						}
					}

					// Recommute entries not already in the selection are added with their expiry
					// capped by their EndDate. Example: with _dayToCommute 30, an EndDate 10 days
					// away gives an expiry on EndDate, and an EndDate 100 days away gives today
					// plus 30 at midnight.
					foreach (var l in recentLics)
					{
						string licKey = l.IssuingServer + l.IssuingBucket + l.LicenseName;
						if (!commutingLics.Select(data => data.IssuingServer + data.IssuingBucket + data.LicenseName)
							.Contains(licKey))
						{
							l.BirthDate = DateTime.Now;
							if (l.EndDate.Date > DateTime.Today.AddDays(_dayToCommute).Date)
							{
								l.ExpiryDate = DateTime.Today.AddDays(_dayToCommute).Date;
							}
							else
							{
								l.ExpiryDate = l.EndDate;
							}

							commutingLics.Add(l);
						}
					}

					// There are three call forms: a non-zero token count commutes by tokens for
					// the requested days, a _noLimitCommute of 1 passes 0 days and 0 tokens, and
					// otherwise only days are passed.
					var progressResult = ProgressDialog.Execute(null, "Commuting licenses, please wait...",
						(bw, we) =>
						{
							if (TokenToCommute != 0)
							{
								ret = CommuteLicenses(commutingLics, _dayToCommute, TokenToCommute);
							}
							else if (_noLimitCommute == 1)
							{
								ret = CommuteLicenses(commutingLics, 0, 0);
							}
							else
							{ 
								ret = CommuteLicenses(commutingLics, _dayToCommute, 0);
							}
						});

					if (progressResult.OperationFailed)
					{
						MessageBox.Show("SLM Commuting Progress failed.");
					}

					// Add Recent Commuted to Collection
					if (ret == 1)
					{
						// After success the recent list is replaced by exactly what was just
						// commuted, with the same EndDate cap, so a later recommute repeats this
						// request; token and pool licenses are left out of it.
						NeedRecommuteAll = false;
						_recentCommutedLicenseCollection.Clear();
						foreach (License l in commutingLics)
						{
							LicenseViewModel lv = new LicenseViewModel(l);
							lv.StartDate = DateTime.Now;

							if (l.EndDate.Date > DateTime.Today.AddDays(_dayToCommute).Date)
							{
								lv.EndDate = DateTime.Today.AddDays(_dayToCommute).Date;
							}
							else
							{
								lv.EndDate = l.EndDate;
							}
							lv.Unit = l.UnitReqd;
							lv.SetToCommuted();
							lv.IsChecked = true;
							if (!(lv.Name.Contains("AEA__Token") || lv.Name.Contains("SLM_Pool") || lv.Name.Contains("AET_Token")))
							{
								_recentCommutedLicenseCollection.Add(lv);
							}
						}
					}
				}
				catch (Exception e)
				{
					Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR" + e.Message, "ERROR");
				}
				finally
				{
					// Reloads from the commuter only after success; on failure the tree keeps the
					// pending-selection marks set by GetCommutingLicenses.
					if (ret == 1)
					{
						PopulateCommutedLicenses();
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR" + e.Message, "ERROR");
			}
			finally
			{
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "EXIT", "VERBOSE");
			}
		}

		/// <summary>
		/// Unommute Selected Licenses
		/// </summary>
		private void PerformUnCommute()
		{
			Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "ENTER", "VERBOSE");
			try
			{
				// Deferred query over the entries flagged NeedToReturn; it is copied into
				// LicsToReturn so that later removals from the collection do not change what is
				// sent.
				var selectedCommutedLicense = from s in _commutedLicenseCollection
											  where s.NeedToReturn == true
											  select s;

				List<LicenseViewModel> LicsToReturn = new List<LicenseViewModel>();

				if (selectedCommutedLicense.Count() == 0)
				{
					MessageBox.Show("Please select license(s) to return. No transactions occurred. ", "SLM Commute", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return;
				}

				foreach (var l in selectedCommutedLicense)
				{
					LicsToReturn.Add(l);
				}

				var progressResult = ProgressDialog.Execute(null, "Returning license(s), please wait...",
                    (bw, we) => {
                        // UncommuteLicenses returns true when any server group failed, so the
                        // local removal happens only when every group succeeded. Entries are
                        // removed from the end backward so RemoveAt does not shift indexes still
                        // to be visited, and the counters drop by each entry's Unit.
                        if (UncommuteLicenses(LicsToReturn, false) == false)
                        {
                            for (int i = _commutedLicenseCollection.Count - 1; i >= 0; --i)
                            {
                                LicenseViewModel l = _commutedLicenseCollection[i];
                                if (l.NeedToReturn)
                                {
                                    _commutedLicenseCollection.RemoveAt(i);
                                    UpdateLicenseTree(l, true, false);
                                    if (l.Name.Contains("AEA__Token") || l.Name.Contains("SLM_Pool") || l.Name.Contains("AET_Token"))
                                    {
                                        TokensCommuted -= Int32.Parse(l.Unit);
                                    }
                                    else
                                    {
                                        LicensesCommuted -= Int32.Parse(l.Unit);
                                    }
                                }
                            }
                        }
                    }, ProgressDialogSettings.WithSubLabel);

				if (progressResult.OperationFailed)
				{
					MessageBox.Show("SLM Commuting Progress failed.");
				}

				// Rebuilds both lists and the counters from the commuter in every outcome,
				// including after recommutes started inside UncommuteLicenses.
				PopulateCommutedLicenses();

			}
			catch (Exception)
			{
			}
			Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "EXIT", "VERBOSE");
		}

		/// <summary>
		/// Uncommute All Licenses
		/// </summary>
		private void PerformUnCommuteAll(bool silent = false)
		{
			Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "ENTER", "VERBOSE");

			// With nothing commuted the method ends at once; silent suppresses every message box
			// in the method, not just this one.
			if (!_commutedLicenseCollection.Any() && !_commutedSuitesOrTokensCollection.Any())
			{
				if (!silent)
				{
					MessageBox.Show("No transactions occurred. ", "SLM Commute", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				return;
			}
			var progressResult = ProgressDialog.Execute(null, "Returning licenses, please wait...",
				(bw, we) =>
				{
					// Suite and token entries are moved into the main list so one loop returns
					// everything; their own list is emptied before the returns are attempted.
					if (_commutedSuitesOrTokensCollection.Any())
					{
						foreach (LicenseViewModel l in _commutedSuitesOrTokensCollection)
						{
							_commutedLicenseCollection.Add(l);
						}
					}

					_commutedSuitesOrTokensCollection.Clear();

					if (_commutedLicenseCollection.Any())
					{
						// Makes one Uncommute call per license, walking backward so RemoveAt keeps
						// the remaining indexes valid. The request has the same
						// 'server|name|bucket|0|0|units' form that CommuteLicenses builds. A
						// failed license stays in the list and the loop moves on to the next.
						for (int iLicenseCount = _commutedLicenseCollection.Count - 1; iLicenseCount >= 0; --iLicenseCount)
						{
							LicenseViewModel l = _commutedLicenseCollection[iLicenseCount];

							string server = l.ServerName;
							string license = l.Name;
							string bucket = l.BucketName;
							string numberOfLicense = l.Unit;


							string serverLicenseInfo = server
													   + "|" + license + "|"
													   + bucket + "|" + "0" + "|" + "0" + "|" + numberOfLicense;
							ProgressDialog.Report(bw, "Returning {0} to {1}...", license, server);
							string errMessage = _commuter.Uncommute(server, serverLicenseInfo);
							if (errMessage == "")
							{
								_commutedLicenseCollection.RemoveAt(iLicenseCount);
								UpdateLicenseTree(l, true, false);
								if (l.Name.Contains("AEA__Token") || l.Name.Contains("SLM_Pool") || l.Name.Contains("AET_Token"))
								{
									TokensCommuted -= Int32.Parse(l.Unit);
								}
								else
								{
									LicensesCommuted -= Int32.Parse(l.Unit);
								}
							}
							else
							{
								Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "error=" + errMessage, "ERROR");
								if (!silent)
								{
									MessageBox.Show(errMessage, "SLM Commute", MessageBoxButton.OK, MessageBoxImage.Error);
								}
							}
						}
					}
				}, ProgressDialogSettings.WithSubLabel);

			// The token request becomes whatever token units remain commuted after the returns.
			TokenToCommute = TokensCommuted;

			// Every recommute flag is cleared, even when some returns failed.
			_recentCommutedLicenseCollection.Where(c => c.NeedToRecommute == true).ToList().ForEach(c => c.NeedToRecommute = false);		
			NeedRecommuteAll = false;

			if (progressResult.OperationFailed)
			{
				if (!silent)
				{
					MessageBox.Show("SLM Commuting Progress failed.");
				}
			}
			Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "EXIT", "VERBOSE");
		}

		/// <summary>
		/// WasLicenseInited
		/// </summary>
		/// <param name="licName"></param>
		/// <param name="licVer"></param>
		/// <param name="initedLics"></param>
		/// <returns></returns>
		public bool WasLicenseInited(string licName, string licVer, List<InitLicenseInfo> initedLics)
		{
			// Looks for the first entry with the same license name, compared exactly, and a Bucket
			// equal to licVer ignoring case. A 'Success' status returns true. Any other status
			// returns false and removes that entry from the caller's list, provided its LicName is
			// not empty. With no match the list is unchanged and the result is false.
			bool bInited = false;
			InitLicenseInfo licInfoToRemove = new InitLicenseInfo();

			foreach (InitLicenseInfo initLicInfo in initedLics)
			{
				if (licName == initLicInfo.LicName &&
					licVer.Equals(initLicInfo.Bucket, StringComparison.InvariantCultureIgnoreCase) &&
					initLicInfo.Status.Equals("Success", StringComparison.InvariantCultureIgnoreCase))
				{
					bInited = true;
					break;
				}
				else if (licName == initLicInfo.LicName &&
					licVer.Equals(initLicInfo.Bucket, StringComparison.InvariantCultureIgnoreCase) &&
					!initLicInfo.Status.Equals("Success", StringComparison.InvariantCultureIgnoreCase))
				{
					bInited = false;
					licInfoToRemove = initLicInfo;
					break;
				}
			}

			//Clean up the element
			if (!string.IsNullOrEmpty(licInfoToRemove.LicName))
			{
				initedLics.Remove(licInfoToRemove);
			}

			return bInited;
		}

		/// <summary>
		/// CommuteLicenses
		/// </summary>
		/// <param name="commutingLics"></param>
		/// <param name="dayToCommute"></param>
		/// <param name="tokenToCommute"></param>
		/// <returns></returns>
		private int CommuteLicenses(List<License> commutingLics, int dayToCommute, int tokenToCommute = 0)
		{
			// Returns 1 when every server group commutes and 0 when any group's Commute call
			// returns an error; the later groups are still attempted after a failure. Licenses are
			// grouped by issuing server and sent as one comma-separated request per server.
			int ret = 1;
			try
			{
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "EXIT", "VERBOSE");

				List<License> licenseCheckForAdmin = new List<License>();

				var query = from lic in commutingLics
							group lic by lic.IssuingServer into g
							select new { key = g.Key, lics = g };


				foreach (var g in query)
				{
					string server = g.key.ToString();
					string strLicCommuting = "";
					string licsAll = "";
					string licAll = "";
					List<License> lics = new List<License>();
					lics.AddRange(g.lics);
					foreach (License l in lics)
					{
						licAll = licAll + l.LicenseName + " ";
						// Example: licenses A with 1 unit and B with 2 units on server s1, bucket
						// bk, give 's1|A|bk|0|0|1,s1|B|bk|0|0|2' once the trailing comma is
						// trimmed.
						strLicCommuting = l.IssuingServer + "|" + l.LicenseName + "|" + l.IssuingBucket + "|0|0|" + l.UnitReqd.ToString();
						licsAll = licsAll + strLicCommuting + ",";
					}
					licsAll = licsAll.TrimEnd(',');

					string retStr = "";

					// A token count of 0 selects the days-only Commute; any other value is passed
					// through as the token count.
					if (tokenToCommute == 0)
					{
						retStr = _commuter.Commute(server, licsAll, dayToCommute);
					}
					else
					{

						retStr = _commuter.Commute(server, licsAll, dayToCommute, tokenToCommute);
					}

					if (String.Compare(retStr, "") == 0)
					{
						// After a successful commute each license is validated against a local
						// security server handle, which is released after the loop; licenses that
						// fail validation are collected for the administrator check below.
						Interop.SLMCommuteLib.SecServer localSecServer = _commuter.GetLocalSecServer();

						_commuter.GetCommutedLicenses();

						foreach (License i in lics)
						{
							string res = "";

							if (!_commuter.ValidateLicenseEx(i, ref res, localSecServer))
							{
								Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "Validate Error " + res, "Error");
								licenseCheckForAdmin.Add(i);
							}
						}

						_commuter.ReleaseSecServer(localSecServer);
					}
					else
					{
						ret = 0;

						if (_slmCommonErrorDlg == null)
						{
							_slmCommonErrorDlg = new Interop.SLMErrorDialogLib.SLMCommonErrorDialogObject();
							_slmCommonErrorDlg.InformationFlag = 1;
						}
						Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR:" + retStr, "ERROR");

						// Picks the name to show: the group's first name by default, replaced by
						// each later name found in the error text, so the last match wins.
						// Example: licAll 'A B ' with an error that mentions B shows B. The
						// trailing space leaves an empty last word, which the length test skips.
						string[] splitwords = licAll.Split(' ');

						// Token/Suite licAll may include more than 1 license
						string errLicName = splitwords[0];
						foreach (var s in splitwords)
						{
							if (s.Length > 0 && retStr.Contains(s))
							{
								errLicName = s;
							}
						}
						_slmCommonErrorDlg.Display(errLicName, retStr);
					}

					// Commute all first and then check
					if (licenseCheckForAdmin.Count() > 0 && !XmlHelper.IsUserAdministrator())
					{
						// Write the licenses to xml file and prompt user to restart app with administrator mode
						XmlHelper.SerializeToXML(lics);

						string str = "Unable to initialize or validate the licenses. The license(s) must be initialized in administrator mode. Please exit the SLM Commute and restart it as administrator. ";

						Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "error=" + retStr, "ERROR");

						MessageBox.Show(str, "SLM Commute", MessageBoxButton.OK, MessageBoxImage.Warning);

						// Sends back to this server whatever the commuter reports as commuted,
						// then clears the list so later groups are judged on their own licenses;
						// ret stays 1 here, so PerformCommute still treats the call as a success.
						string sLicUncommute = _commuter.GetCommutedLicenseStr();	
						if (!string.IsNullOrEmpty(sLicUncommute))
						{
							_commuter.Uncommute(server, sLicUncommute);	
						}	
						licenseCheckForAdmin.Clear();
						
					}

				}
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR" + e.Message, "ERROR");
			}
			finally
			{
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "EXIT", "VERBOSE");
			}

			return ret;
		}


		/// <summary>
		/// Method UncommuteLicenses
		/// </summary>
		/// <param name="Lics"></param>
		/// <returns></returns>
		private bool UncommuteLicenses(List<LicenseViewModel> Lics, bool recommuting = false)
		{
			// Returns true when any server group's Uncommute call failed. Licenses are grouped by
			// ServerName, and each group becomes one request string of the same form that
			// CommuteLicenses builds.
			bool bFailed = false;
			var query = from lic in Lics
						group lic by lic.ServerName into g
						select new { key = g.Key, lics = g };

			foreach (var g in query)
			{
				string server = g.key.ToString();
				string licsAll = "";
				string strLic = "";
				string licNameStr = "";
				List<LicenseViewModel> licsToReturn = new List<LicenseViewModel>();

				// Deferred: it is evaluated only when the recommute loop runs, after the return,
				// and covers entries on every server that are not flagged for return.
				var q = from s in _commutedLicenseCollection
						where s.NeedToReturn == false
						select s;

				bool bReloadToken = false;

				// When suite or token entries exist and the first one belongs to this server,
				// everything commuted to that server is returned along with them, not just the
				// selected group, and bReloadToken then triggers a recommute of the unflagged
				// licenses.
				if (_commutedSuitesOrTokensCollection.Count() > 0 && _commutedSuitesOrTokensCollection[0].ServerName == server)
				{
					licsToReturn.AddRange(_commutedSuitesOrTokensCollection);
					var q1 =
					from s in _commutedLicenseCollection
					where s.ServerName == server
					select s;
					licsToReturn.AddRange(q1);
					bReloadToken = true;
				}
				else
				{
					licsToReturn.AddRange(g.lics);
				}

				foreach (LicenseViewModel l in licsToReturn)
				{
					licNameStr = licNameStr + l.Name + " ";
					strLic = l.ServerName + "|" + l.Name + "|" + l.BucketName + "|0|0|" + l.Unit;
					licsAll = licsAll + strLic + ",";
					// The tree nodes are marked available before the Uncommute call is made,
					// whatever its outcome.
					UpdateLicenseTree(l, true);
				}

				licsAll = licsAll.TrimEnd(',');

				string errMessage = _commuter.Uncommute(server, licsAll);

				if (String.Compare(errMessage, "") == 0)
				{
					if (bReloadToken && !recommuting)
					{
						List<License> licsToRecommute = new List<License>();

						foreach (var l in q)
						{
							licsToRecommute.Add(l.License);
						}

						_commutedSuitesOrTokensCollection.Clear();
						if (licsToRecommute.Count() > 0)
						{
							// Recommute days come from the first license's remaining time,
							// truncated to whole days: an expiry 10.6 days ahead gives 10. The
							// current TokensCommuted value is passed as the token count, and the
							// recommute is skipped when the caller passes recommuting as true.
							DateTime dt = licsToRecommute[0].ExpiryDate;
							TimeSpan t = dt.Subtract(DateTime.Now);
							int iDays = t.Days;

							CommuteLicenses(licsToRecommute, iDays, TokensCommuted);
						}
					}

				}
				else
				{
					bFailed = true;

					Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "error=" + errMessage, "ERROR");
					MessageBox.Show(errMessage, "SLM Commute", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			return bFailed;
		}
		#endregion

		#region Command Properties

		/// <summary>
		/// Property  PerformCommuteCommand
		/// </summary>
		public ICommand PerformCommuteCommand
		{
			get
			{
				// Each command object is created on first access and reused after that; the second
				// delegate decides whether the command can run.
				if (this._performCommuteCommand == null)
				{
					this._performCommuteCommand = new RelayCommand(
						param => PerformCommute(),
						param => CanPerformCommute()
						);
				}
				return this._performCommuteCommand;
			}
		}

		/// <summary>
		/// CanPerformCommute
		/// </summary>
		/// <returns></returns>
		public bool CanPerformCommute()
		{
			// Sets TxtErrorMsg as a side effect, so the message changes each time the command
			// state is queried. On tab index 3, only a pool entry in the suites or tokens list or
			// in the recent list blocks commuting.
			if (TabCtlrIndex == 3)
			{
				if (_commutedSuitesOrTokensCollection.Select(data => data.Name).Contains("SLM_Pool"))
				{
					TxtErrorMsg = "SLM Commute has detected Token commuted licenses. You must return all licenses before you can commute any others. Please click Return All button on the Commuted Licenses tab.";
					return false;
				}

				if (_recentCommutedLicenseCollection.Select(data => data.Name).Contains("SLM_Pool"))
				{
					TxtErrorMsg = "SLM Commute has detected Token commuted licenses. You must return all licenses before you can commute any others. Please click Return All button on the Commuted Licenses tab.";
					return false;
				}
				TxtErrorMsg = "";
				return true;
			}
			else
			{
				TxtErrorMsg = "";

				// On the other tabs commuting is blocked while suite or token entries exist. When
				// recent entries are flagged for recommute, the answer depends only on the main
				// commuted list instead: commuting is allowed only while that list is empty.
				bool canCommute = !AlreadyHaveSuitesOrTokens();

				if (_recentCommutedLicenseCollection.Any())
				{
					if (!_recentCommutedLicenseCollection.Any(s => s.NeedToRecommute == true))
					{
						canCommute = !AlreadyHaveSuitesOrTokens();
					}
					else if (CommutedLicenseCollection != null)
					{
						if (CommutedLicenseCollection.Any())
							canCommute = false;
						else
							canCommute = true;
					}
				}

				return canCommute;
			}
		}


		/// <summary>
		/// CanPerformUnCommute
		/// </summary>
		/// <returns>bool</returns>
		public bool CanPerformUnCommute()
		{
			// Only the main list counts here; suite or token entries alone do not enable single
			// returns.
			return (CommutedLicenseCollection != null && CommutedLicenseCollection.Any());
		}

		/// <summary>
		/// Property PerformUnCommuteCommand
		/// </summary>
		public ICommand PerformUnCommuteCommand
		{
			get
			{
				if (this._performUnCommuteCommand == null)
				{
					this._performUnCommuteCommand =
						  new RelayCommand(
							   param => PerformUnCommute(),
							   param => CanPerformUnCommute()
							   );
				}
				return this._performUnCommuteCommand;
			}
		}

		/// <summary>
		/// CanPerformUnCommuteAll
		/// </summary>
		/// <returns></returns>
		public bool CanPerformUnCommuteAll()
		{
			// True while either commuted list has entries, so suite or token entries alone are
			// enough.
			if (CommutedLicenseCollection.Any())
				return true;

			if (_commutedSuitesOrTokensCollection.Any())
				return true;

			return false;
		}

		/// <summary>
		/// Property PerformUnCommuteAllCommand
		/// </summary>
		public ICommand PerformUnCommuteAllCommand
		{
			get
			{
				if (this._performUnCommuteAllCommand == null)
				{
					this._performUnCommuteAllCommand =
						  new RelayCommand(
							   param => PerformUnCommuteAll(false),
							   param => CanPerformUnCommuteAll()
							   );
				}
				return this._performUnCommuteAllCommand;
			}
		}



		/// <summary>
		/// AddServers
		/// </summary>
		/// <param name="servernames"></param>
		public void AddServers(string[] servernames, bool isBroadCast)
		{
			try
			{
				// Names already listed, or that resolve to the address of a listed server, are
				// skipped. A name that does not resolve is still queried, because the test passes
				// when its address is empty. On a query error the server is dropped, with a
				// message only when the name was typed rather than broadcast.
				Mouse.OverrideCursor = Cursors.Wait;

				//Refresh cache Servers
				RefreshServers();

				// Lazy projection over ServerCollection; the collection stays unchanged while it
				// is read, because new nodes are added only after the loop.
				IEnumerable<string> currServerNames = ServerCollection.Select(data => data.Name);

				var currIps = new List<string>();
				foreach (var single in currServerNames)
				{
					currIps.Add(DnsHelper.GetIPAddress(single));
				}

				List<Server> newServers = new List<Server>();
				foreach (string server in servernames)
				{

					if (!currServerNames.Contains(server))
					{
						if (string.IsNullOrEmpty(DnsHelper.GetIPAddress(server)) || !currIps.Contains(DnsHelper.GetIPAddress(server)))
						{
							string err;
							var serverNewLicenses = _commuter.GetCommuterLicensesOnServer(server, out err);
							if (err == "")
							{
								newServers.AddRange(serverNewLicenses);
							}
							else if (!isBroadCast)
							{
								MessageBox.Show(err + "\n\n" + server + " will not be added to the list of available servers.", "SLM Commute", MessageBoxButton.OK, MessageBoxImage.Warning);
								Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "error=" + err, "ERROR");
							}
						}
					}
				}

				// Each new server's buckets get their products through XmlHelper before the model
				// and its view node are added, keeping Servers and ServerCollection in the same
				// order.
				foreach (Server s in newServers)
				{
					foreach (Bucket b in s.Buckets)
					{
						XmlHelper.AddProductToBucket(s.ServerName, b);
					}

					Servers.Add(s);
					ServerCollection.Add(new ServerViewModel(s));
				}
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "error=" + e.Message, "ERROR");
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		/// <summary>
		/// PerformBroadcastServers
		/// </summary>
		private void PerformBroadcastServers()
		{
			try
			{
				Mouse.OverrideCursor = Cursors.Wait;

				// A null result adds nothing, and broadcast mode keeps query errors silent.
				string[] servernames = _commuter.GetBroadcastServers();
				if (servernames != null)
				{
					AddServers(servernames, true);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "error=" + e.Message, "ERROR");
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		/// <summary>
		/// Property GetBroadcastServersCommand
		/// </summary>
		public ICommand GetBroadcastServersCommand
		{
			get
			{
				if (this._getBroadcastServersCommand == null)
				{
					this._getBroadcastServersCommand =
						  new RelayCommand(
							   param => PerformBroadcastServers()
							   );
				}
				return this._getBroadcastServersCommand;
			}
		}


		/// <summary>
		/// PerformAddServer
		/// </summary>
		private void PerformAddServer()
		{
			if (!String.IsNullOrEmpty(TxtAddServer))
			{
				// Each comma-separated piece is passed as typed, without trimming, and the text
				// box is cleared afterwards whatever the outcome.
				string[] servers = TxtAddServer.Split(',');
				AddServers(servers, false);
				TxtAddServer = "";
			}
		}

		/// <summary>
		/// Property AddServerCommand
		/// </summary>
		public ICommand AddServerCommand
		{
			get
			{
				if (this._addServerCommand == null)
				{
					this._addServerCommand =
						  new RelayCommand(
							   param => PerformAddServer()
							   );
				}
				return this._addServerCommand;
			}
		}


		/// <summary>
		/// PerformRemoveServer
		/// </summary>
		private void PerformRemoveServer()
		{
			int i;
			RefreshServers();

			// Walks from the end, removes the first selected server found that is not configured,
			// then stops; configured servers are never removed here.
			for (i = ServerCollection.Count - 1; i >= 0; --i)
			{
				ServerViewModel s = ServerCollection[i];
				if (s.IsSelected == true && !_configserver.Contains(s.Name))
				{
					Server removedFromCollectionServer = ServerCollection[i].Server;
					ServerCollection.RemoveAt(i);
					Servers.Remove(removedFromCollectionServer);
					break;
				}
			}
		}

		/// <summary>
		/// CanPerformRemoveServer
		/// </summary>
		/// <returns></returns>
		public bool CanPerformRemoveServer()
		{
			int i;
			bool bSelected = false;

			for (i = ServerCollection.Count - 1; i >= 0; --i)
			{
				ServerViewModel s = ServerCollection[i];

				// Returns false whenever a configured server is selected, which disables removal
				// even when other selected servers could go.
				if (_configserver.Contains(s.Name) && s.IsSelected == true)
				{
					bSelected = true;
					break;
				}
			}

			return !bSelected;
		}

		/// <summary>
		/// Property RemoveServerCommand
		/// </summary>
		public ICommand RemoveServerCommand
		{
			get
			{
				if (this._removeServerCommand == null)
				{
					this._removeServerCommand =
						  new RelayCommand(
							   param => PerformRemoveServer(),
							   param => CanPerformRemoveServer()
							   );
				}
				return this._removeServerCommand;
			}
		}



		/// <summary>
		/// PerformHelpAbout
		/// </summary>
		private void PerformHelpAbout()
		{
			try
			{
				// The version shown comes from the executing assembly; any failure with the about
				// box COM object ends in a warning that it is not installed correctly.
				Interop.ASPENABOUTBOXLib.AspenAboutBox aboutBox = new Interop.ASPENABOUTBOXLib.AspenAboutBox();

				aboutBox.AppName = "BelneLia SLM Commute";
				aboutBox.AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
				aboutBox.ExternalVersion = "V10";
				aboutBox.BeginCopyDate = "2012";
				aboutBox.EndCopyDate = DateTime.Now.Year.ToString();
				aboutBox.Show();
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR" + e.Message, "ERROR");
				MessageBox.Show("AspenAboutBox.dll is not installed correctly.", "SLM Commute", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Property HelpAboutCommand
		/// </summary>
		public ICommand HelpAboutCommand
		{
			get
			{
				if (this._helpAboutCommand == null)
				{
					this._helpAboutCommand =
						  new RelayCommand(
							   param => PerformHelpAbout());
				}
				return this._helpAboutCommand;
			}
		}

		/// <summary>
		/// PerformCloseHelp
		/// </summary>
		public void PerformCloseHelp()
		{
			try
			{
				// Errors are shown in a message box; this also runs from the finalizer.
				slmHtmlHelp.CloseHelpWindow();
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "SLM Commute", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// PerformShowHelp
		/// </summary>
		private void PerformShowHelp()
		{
			try
			{
				// When OpenHelpTopic returns false the helper's own error text is shown; an
				// exception shows a warning instead.
				if (slmHtmlHelp.OpenHelpTopic() == false)
				{
					MessageBox.Show(slmHtmlHelp.GetHelpError(), "SLM Commute", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "SLM Commute", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Property ShowHelpCommand
		/// </summary>
		public ICommand ShowHelpCommand
		{
			get
			{
				if (this._showHelpCommand == null)
				{
					this._showHelpCommand = new RelayCommand(param => PerformShowHelp());
				}
				return this._showHelpCommand;
			}
		}
		/// <summary>
		/// Method ExitCommand
		/// </summary>
		public ICommand ExitCommand
		{
			get
			{
				if (this.exitCommand == null)
					this.exitCommand = new RelayCommand(Exit);
				return this.exitCommand;
			}
		}

		/// <summary>
		/// Exit
		/// </summary>
		/// <param name="obj"></param>
		/// 
		public void Exit(object obj)
		{
			try
			{
				// Only servers that are not configured are saved, so the next start restores the
				// user-added ones while the configured ones come from the configuration again. The
				// recent list is saved only when it is non-empty, so after a session that cleared
				// it the saved file is left as it was.
				RefreshServers();
				List<Server> newServers = new List<Server>();
				foreach (Server s in Servers)
				{
					if (!_configserver.Contains(s.ServerName))
					{
						newServers.Add(s);
					}
				}
				XmlHelper.SaveServerXML(newServers);

				if (_recentCommutedLicenseCollection.Count() > 0)
				{
					XmlHelper.SerializeToRecentCommutedXML(_recentCommutedLicenseCollection);
				}

				_commuter = null;

				if (_slmCommonErrorDlg != null) Marshal.ReleaseComObject(_slmCommonErrorDlg);
                _slmCommonErrorDlg = null;

				// Shutdown runs on both paths, so a save failure still closes the application.
				System.Windows.Application.Current.Shutdown();
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR" + e.Message, "ERROR");
				System.Windows.Application.Current.Shutdown();
			}
		}

		/// <summary>
		/// CheckNumDaysToCommute
		/// </summary>
		/// <param name="dayToCommute"></param>
		/// <returns></returns>
		public int CheckNumDaysToCommute(int dayToCommute)
		{
			string maxCommuterDay;
			// The limit comes from the registry value, then the environment variable, then the
			// default; a missing key is skipped. The result can only lower MaxCommuterDay.
			// Example: registry '60' with MaxCommuterDay 1827 sets the limit to 60, and a request
			// of 90 or 0 then shows a message, resets DayToCommute to 60 and returns 0. A value
			// that does not parse as an integer skips the check and returns 1.
			using (var key = Registry.LocalMachine.OpenSubKey(@"Software\BelneLia\SLM\Configuration"))
			{
				maxCommuterDay = key != null ? (string)key.GetValue(strMAXCOMMUTERDAYS) : null;
				if (string.IsNullOrEmpty(maxCommuterDay))
				{
					maxCommuterDay = Environment.GetEnvironmentVariable(strMAXCOMMUTERDAYS);
				}
				if (String.IsNullOrEmpty(maxCommuterDay))
				{
					maxCommuterDay = gDefaultCommuterDays.ToString();
				}
				int daysToCommute;
				if (Int32.TryParse(maxCommuterDay, out daysToCommute))
				{
					daysToCommute = Math.Min(MaxCommuterDay, daysToCommute);
					MaxCommuterDay = daysToCommute;
					if (dayToCommute <= 0 || dayToCommute > daysToCommute)
					{
						MessageBox.Show("You are only allowed to commute a license between 1 and " + daysToCommute.ToString() + " days.", "SLM Commute", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						DayToCommute = daysToCommute;
						return 0;
					}
				}
			}
			return 1;
		}

		/// <summary>
		/// CheckUnitsToCommute
		/// </summary>
		/// <param name="commutingLics"></param>
		/// <returns></returns>
		public int CheckUnitsToCommute(List<License> commutingLics)
		{
			// Returns 0 and shows a message when any license's UnitReqd exceeds its
			// MaxUnitAllowed, and fills a missing limit with 32766 on the license itself. Example:
			// UnitReqd '40' with MaxUnitAllowed '25' stops at that license and reports 25. A
			// non-numeric value throws to the caller.
			string max = "32766";
			bool bErr = false;
			foreach (License lic in commutingLics)
			{
				if (string.IsNullOrEmpty(lic.MaxUnitAllowed))
				{
					lic.MaxUnitAllowed = max;
				}
				if (Int32.Parse(lic.UnitReqd) > Int32.Parse(lic.MaxUnitAllowed))
				{
					bErr = true;
					max = lic.MaxUnitAllowed;
					break;
				}
			}
			if (bErr == true)
			{
				MessageBox.Show("You are only allowed to commute the number of a license between 1 and " + max + ".  Please correct the number of licenses and continue.",
					"SLM Commute", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return 0;
			}
			return 1;
		}

		/// <summary>
		/// CheckTokensToCommute
		/// </summary>
		/// <param name="commutingLics"></param>
		/// <returns></returns>
		public int CheckTokensToCommute(List<License> commutingLics)
		{
			// Applies the same test and message as CheckUnitsToCommute.
			string max = "32766";
			bool bErr = false;
			foreach (License lic in commutingLics)
			{
				if (string.IsNullOrEmpty(lic.MaxUnitAllowed))
				{
					lic.MaxUnitAllowed = max;
				}
				if (Int32.Parse(lic.UnitReqd) > Int32.Parse(lic.MaxUnitAllowed))
				{
					bErr = true;
					max = lic.MaxUnitAllowed;
					break;
				}
			}
			if (bErr == true)
			{
				MessageBox.Show("You are only allowed to commute the number of a license between 1 and " + max + ".  Please correct the number of licenses and continue.",
					"SLM Commute", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return 0;
			}
			return 1;
		}

		/// <summary>
		/// GetTotalSlectedTokens
		/// </summary>
		/// <param name="totalTokens"></param>
		/// <param name="myMinimumTokens"></param>
		/// <param name="myMaxTokens"></param>
		/// <param name="bCrossBuckets"></param>
		public void GetTotalSlectedTokens(ref int totalTokens, ref int myMinimumTokens, ref int myMaxTokens,
			ref bool bCrossBuckets, ref int myMaxCommuterDay)
		{
			try
			{
				// Every output is reset at entry except myMaxCommuterDay, which changes only when
				// a license version matches; any exception is swallowed, leaving whatever was
				// accumulated up to that point.
				totalTokens = 0;
				myMinimumTokens = 0;
				myMaxTokens = 32766;
				bCrossBuckets = false;
				List<string> serverBucketKeys = new List<string>();

				List<License> forRecommuteLics = new List<License>();
				{
					var recentCommutedLicenseToRecommute = from s in _recentCommutedLicenseCollection
														   where s.NeedToRecommute == true
														   select s;

					if (recentCommutedLicenseToRecommute.Count() > 0)
					{
						foreach (var l in recentCommutedLicenseToRecommute)
						{
							forRecommuteLics.Add(l.License);
						}
					}
				}

				// Calling GetCommutingLicenses here also marks the selected tree nodes and
				// re-dates the licenses, so every selection change has those side effects.
				List<License> licList = GetCommutingLicenses();

				List<License> lics = new List<License>();

				lics.AddRange(licList);
				lics.AddRange(forRecommuteLics);

				List<License> commutingLic = new List<License>();

				// The selection and the recommute entries are merged with the same
				// server+bucket+name duplicate key, and the selection wins.
				foreach (License l in lics)
				{
					string licKey = l.IssuingServer + l.IssuingBucket + l.LicenseName;
					if (!commutingLic.Select(data => data.IssuingServer + data.IssuingBucket + data.LicenseName).Contains(licKey))
					{
						l.BirthDate = DateTime.Now;
						l.ExpiryDate = DateTime.Now.AddDays(_dayToCommute);
						if (l.LicenseVersion == VLS_LICENSE_VERSION_700)
						{
							myMaxCommuterDay = 30;
						}
						commutingLic.Add(l);
					}
				}

				var query = from lic in commutingLic
							group lic by lic.IssuingServer into g
							select new { key = g.Key, lics = g };

				List<string> strBuckets = new List<string>();
				List<string> strServers = new List<string>();
				if (query.Count() > 0)
				{
					// totalTokens sums TokenValue times units across all servers. maxtokenOneSuite
					// restarts at each new server|bucket key, and myMaxTokens keeps the last
					// group's running sum. myMinimumTokens is the largest single TokenValue in the
					// last server group. Example: one bucket holding TokenValue 3 with 2 units and
					// 5 with 1 gives a total of 11, a maximum of 11 and a minimum of 5.
					foreach (var g in query)
					{
						myMinimumTokens = 0;
						int maxtokenOneSuite = 0;

						string myKey = "";
						List<License> servLicList = new List<License>();
						servLicList.AddRange(g.lics);
						foreach (License l in servLicList)
						{
							totalTokens = totalTokens + l.TokenValue * Int32.Parse(l.UnitReqd);
							myKey = l.IssuingServer + "|" + l.IssuingBucket;
							if (!strBuckets.Contains(l.IssuingBucket))
							{
								strBuckets.Add(l.IssuingBucket);
							}
							if (!strServers.Contains(l.IssuingServer))
							{
								strServers.Add(l.IssuingServer);
							}
							if (!serverBucketKeys.Contains(myKey))
							{
								serverBucketKeys.Add(myKey);
								maxtokenOneSuite = 0;
							}
							maxtokenOneSuite = maxtokenOneSuite + l.TokenValue * Int32.Parse(l.UnitReqd);
							if (myMinimumTokens < l.TokenValue)
							{
								myMinimumTokens = l.TokenValue;
							}
						}
						myMaxTokens = maxtokenOneSuite;
					}
				}

				IsCrossBucket = strBuckets.Count > 1;
				IsCrossServer = strServers.Count > 1;

				// More than one server|bucket pair sets the cross flag and lifts the maximum to
				// the overall total. Example: the two licenses above in different buckets leave
				// maxtokenOneSuite at 5 for the second key, then myMaxTokens becomes 11.
				if (serverBucketKeys.Count() > 1)
				{
					bCrossBuckets = true;
					myMaxTokens = totalTokens;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// CanSelectLicenseCommand
		/// </summary>
		/// <returns></returns>
		public bool CanSelectLicenseCommand()
		{
			return true;
		}

		/// <summary>
		/// PerformSelectLicense
		/// </summary>
		/// <param name="param"></param>
		private void PerformSelectLicense(object param)
		{
			bool bResult;
			ProductViewModel p = null;

			// param may be a product or a single license view model; the cast to ProductViewModel
			// is tried first, and a failed cast falls back to LicenseViewModel. Unchecking resets
			// the affected nodes to available with one unit.
			if (param != null)
			{
				try
				{
					p = (ProductViewModel)param;
					bResult = true;
				}
				catch (Exception)
				{
					bResult = false;
				}

				if (bResult == true && p != null)
				{
					if (p.IsChecked == false)
					{
						foreach (LicenseViewModel li in p.LicenseCollection)
						{
							UpdateLicenseTree(li, true, false);
						}
					}
				}
				if (bResult == false)
				{
					try
					{
						LicenseViewModel li = (LicenseViewModel)param;

						if (li.IsChecked == false)
						{
							UpdateLicenseTree(li, true, false);
						}
					}
					catch (Exception)
					{
					}
				}
			}

			// The token totals are recomputed from the whole selection after every click.
			int totalTokens = 0;
			int minTokens = 0;
			int maxTokens = 32766;
			int maxDays = gDefaultCommuterDays;
			GetTotalSlectedTokens(ref totalTokens, ref minTokens, ref maxTokens,
			ref DoCrossServerBucketCommute, ref maxDays);
			MinTokenToCommute = minTokens;
			MaxTokenToCommute = maxTokens;

			// Token commuting is enabled only when a real maximum was computed, not the 32766
			// marker, and the selection stays within one bucket and one server; the two branches
			// between them cover every case. Example: with nothing selected the maximum stays
			// 32766, so token commuting is disabled.
			if (MaxTokenToCommute != 32766 && IsCrossBucket == false && IsCrossServer == false)
			{
				CanEnable = true;
				CanCommuteByToken = true;
			}
			else if (MaxTokenToCommute == 32766 || IsCrossBucket == true || IsCrossServer == true)
			{
				CanEnable = false;
				CanCommuteByToken = false;
			}
			// The proposed token count starts at the full total, and MaxCommuterDay takes maxDays:
			// the default, or 30 when a license version matched.
			TokenToCommute = totalTokens;
			MaxCommuterDay = maxDays;

		}

		/// <summary>
		/// Property PerformSelectLicenseCommand
		/// </summary>
		public ICommand SelectLicenseCommand
		{
			get
			{
				if (this._selectLicenseCommand == null)
				{
					this._selectLicenseCommand = new RelayCommand(param => PerformSelectLicense(param), param => CanSelectLicenseCommand());
				}
				return this._selectLicenseCommand;
			}
		}

		/// <summary>
		/// Property canEnable
		/// </summary>
		public bool CanEnable
		{
			get { return canEnable; }
			set
			{
				canEnable = value;
				RaisePropertyChanged(() => CanEnable);
			}
		}

		/// <summary>
		/// Property canCommuteByToken
		/// </summary>
		public bool CanCommuteByToken
		{
			get { return _canCommuteByToken; }
			set
			{
				if (_canCommuteByToken != value)
				{
					_canCommuteByToken = value;
					RaisePropertyChanged(() => CanCommuteByToken);
				}
			}
		}

		/// <summary>
		/// CanAdjustToken
		/// </summary>
		/// <returns></returns>
		public bool CanAdjustToken()
		{
			// Disabled while the selection spans several server|bucket pairs.
			if (DoCrossServerBucketCommute == true)
				return false;
			else
				return true;
		}

		/// <summary>
		/// PerformAdjustToken
		/// </summary>
		public void PerformAdjustToken()
		{
			// Clamps the typed token count into the computed range. Example: with a minimum of 5
			// and a maximum of 11, 20 becomes 11 and 2 becomes 5. If the minimum exceeds the
			// maximum, the maximum wins because it is applied last.
			if (TokenToCommute < MinTokenToCommute)
			{
				TokenToCommute = MinTokenToCommute;
			}
			if (TokenToCommute > MaxTokenToCommute)
			{
				TokenToCommute = MaxTokenToCommute;
			}

		}

		/// <summary>
		/// Property PerformAdjustTokenCommand
		/// </summary>
		public ICommand PerformAdjustTokenCommand
		{
			get
			{
				if (this._performAdjustTokenCommand == null)
				{
					this._performAdjustTokenCommand =
						new RelayCommand(
						   param => PerformAdjustToken(),
						   param => CanAdjustToken()
						   );
				}
				return this._performAdjustTokenCommand;
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// IsRoleBasedSecurityEnabled
		/// </summary>
		/// <param name="bUserInRole"></param>
		/// <param name="maxDays"></param>
		/// <param name="dayEnforced"></param>
		/// <param name="maxTokens"></param>
		/// <param name="tokenEnforced"></param>
		/// <returns></returns>
		private bool IsRoleBasedSecurityEnabled(ref bool bUserInRole,
			ref int maxDays, ref bool dayEnforced, ref int maxTokens, ref bool tokenEnforced)
		{
			Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "ENTER", "VERBOSE");

			// Asks each server in turn and stops at the first whose security service answers and
			// has the commute role; on return, the ref parameters hold that server's user
			// membership and limits. With no such server the result is false, and PerformCommute
			// falls back to the local day limit.
			bool bSecurityEnabled = false;

			// Assume all servers have the same commuter info
			string serverName = "";
			bool bServerIsRuning = false;
			bool bRoleCreated = false;
			try
			{
				// The limits start at -1 and are written only by a server that has the role.
				maxDays = -1;
				maxTokens = -1;
				string err = "";
				foreach (Server server in Servers)
				{
					serverName = server.ServerName;

					CheckRoleBasedSecurityonServer(serverName, ref bServerIsRuning, ref bRoleCreated, ref bUserInRole,
					ref maxDays, ref dayEnforced, ref maxTokens, ref tokenEnforced, ref err);

					if (bServerIsRuning && bRoleCreated)
					{
						bSecurityEnabled = true;
						break;
					}
				}
			}
			catch (Exception se)
			{
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR" + se.Message, "ERROR");
			}
			Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "EXIT", "VERBOSE");

			return bSecurityEnabled;
		}

		/// <summary>
		/// CheckRoleBasedSecurityonServer
		/// </summary>
		/// <param name="serverName"></param>
		/// <param name="isSCCRuning"></param>
		/// <param name="roleCreated"></param>
		/// <param name="bUserAdded"></param>
		/// <param name="maxDays"></param>
		/// <param name="bDayEnforced"></param>
		/// <param name="maxTokens"></param>
		/// <param name="bTokenEnforced"></param>
		/// <param name="error"></param>
		private void CheckRoleBasedSecurityonServer(string serverName, ref bool isSCCRuning, ref bool roleCreated,
			ref bool bUserAdded, ref int maxDays, ref bool bDayEnforced, ref int maxTokens, ref bool bTokenEnforced, ref string error)
		{
			Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "ENTER", "VERBOSE");
			isSCCRuning = false;
			roleCreated = false;

			// Fixed port for the security service; the endpoint URL is built from the server name
			// and this port, and the binding settings come from the named configuration entry.
			int port = 57048;

			error = "";
			try
			{
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, "serverName:" + serverName, "INFO");
				BasicHttpBinding binding = new BasicHttpBinding("BasicHttpBinding_ISLMComSecurityService");
                            
				string endPointStr = string.Format("http://{0}:{1}/SLMComSecurity/SLMComSecurityService/", serverName, port);
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, "endPointStr:" + endPointStr, "INFO");
				EndpointAddress endPoint = new EndpointAddress(endPointStr);
				SLMComSecurityServiceClient sccClient = new SLMComSecurityServiceClient(binding, endPoint);
				// The service's state reply is decompressed and must equal 'ok' for the service to
				// count as running; the role check below runs either way.
				if (Utility.DecompressString(sccClient.GetState()) == "ok")
				{
					Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, "state ok:", "INFO");

					Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, "isSCCRuning = true", "INFO");
					isSCCRuning = true;
				}
				else
				{
					isSCCRuning = false;
					Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, "isSCCRuning = false", "INFO");
					error = "The server " + serverName + " at port number " + port.ToString() + " is unable to accept the message. Please check if the SLM Commute Security Service is up and the port is open.";
					Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, "err = " + error, "INFO");
				}
				if (!sccClient.CheckCommuteRole())
				{
					Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, " roleCreated = false", "INFO");
					roleCreated = false;
				}
				else
				{
					Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, " roleCreated = true", "INFO");
					roleCreated = true;

					// The user counts as in the role only when at least one of the day or token
					// limits is enforced for them.
					string domain = Environment.UserDomainName;
					string userID = Environment.UserName;
					Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, " domain = " + domain, "INFO");
					Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, " user id = " + userID, "INFO");
					domain = Utility.CompressString(domain);
					userID = Utility.CompressString(userID);
					sccClient.GetTokenDayByDomainUser(domain, userID, ref bDayEnforced, ref maxDays, ref bTokenEnforced, ref maxTokens);
					Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, " dayEnforced= " + bDayEnforced.ToString() + " maxDays=" + maxDays.ToString() + " tokenEnforced=" + bTokenEnforced.ToString() + " maxTokens=" + maxTokens.ToString(), "INFO");
					if (bDayEnforced == false && bTokenEnforced == false)
					{
						bUserAdded = false;
					}
					else
					{
						bUserAdded = true;
					}
					Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, " bUserAdded= " + bUserAdded.ToString(), "INFO");
				}
			}
			catch (EndpointNotFoundException endPointExcep)
			{
				// Failures are logged and turned into an error text; isSCCRuning and roleCreated
				// keep whatever was set before the failing call, and IsRoleBasedSecurityEnabled
				// ignores the error text.
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "endPointExcep ERROR" + endPointExcep.Message, "ERROR");
				error = "The server " + serverName + " at port number " + port.ToString() + " is unable to accept the message. Please check if the SLM Commute Security Service is installed and the port is open.";
				isSCCRuning = false;
			}
			catch (FaultException svcExcep)
			{
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "svcExcep ERROR" + svcExcep.Message, "ERROR");
				error = "The server " + serverName + " at port number " + port.ToString() + " is unable to accept the message. Please check if the SLM Commute Security Service is installed and the port is open.";
			}
			catch (Exception ex)
			{
				Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "Exception ERROR" + ex.Message, "ERROR");
				error = "The server " + serverName + " at port number " + port.ToString() + " is unable to accept the message. Please check if the SLM Commute Security Service is installed and the port is open.";
			}
			// Logged on every call, even when error is empty.
			Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, error, "ERROR");

			Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "EXIT", "VERBOSE");
		}
		#endregion
	}
}
