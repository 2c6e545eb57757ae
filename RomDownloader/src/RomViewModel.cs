/*
 * Keeps the lists behind a cascading ROM picker: brands, catalogs, hardware versions and operating
 * systems narrow the choice down to ROM lists, search results and one selected ROM. Each Get or
 * Search method stores in resultKey the reply it expects, then sends a named server function with
 * string arguments through CoreServices. Replies arrive through the ServerReturned event that
 * Initialize subscribes to. They are checked, then passed on the dispatcher to ProcessRomResult
 * and ProcessFilterResult, which both run on every reply and each act only on the keys they
 * recognise. resultKey ties a reply to the latest request, and collectOperatingSystems tells the
 * ROM handler whether to rebuild the OS filter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using FirstFloor.ModernUI.Windows.Controls;
using WperHelper.Core.Interface;
using WperHelper.Core.Model;

namespace Downloader
{
	public class RomViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Multicast list behind ProcessServerData; the constructor adds the ROM handler before the
		/// filter handler, so they run in that order for each reply.
		/// </summary>
		private RomViewModel.ServerDataHandler processServerData;
		/// <summary>
		/// Key of the reply the latest request waits for; every request method overwrites it and
		/// IsSuccessful may replace it. It is null until the first request.
		/// </summary>
		private string resultKey;
		/// <summary>
		/// Set to true only by the two-argument GetRomList; when true, ProcessRomResult rebuilds
		/// OperatingSystems from the ROM list it just filled.
		/// </summary>
		private bool collectOperatingSystems;
		private PropertyChangedEventHandler propertyChanged;
		private ObservableCollection<FilterModel> brands;
		private ObservableCollection<FilterModel> hardwareVers;
		private ObservableCollection<FilterModel> catalogs;
		private ObservableCollection<FilterModel> operatingSystems;
		private ObservableCollection<RomInfo> romList;
		private ObservableCollection<RomInfo> romSearchResultList;
		private RomInfo selectedRom;
		private bool isLoaded;
		private ICore coreServices;

		/// <summary>
		/// Copies the field to a local before the null check, so a concurrent remove cannot null it
		/// between the check and the call.
		/// </summary>
		protected virtual void OnProcessServerData(SerializableDictionary<string, string> source)
		{
			RomViewModel.ServerDataHandler handler = this.processServerData;
			if (handler != null)
			{
				handler.Invoke(source);
			}
		}

		private delegate void ServerDataHandler(SerializableDictionary<string, string> source);

		/// <summary>
		/// Add and remove swap the delegate with Interlocked.CompareExchange and retry when another
		/// thread changed it between the read and the swap, so concurrent subscriptions are not
		/// lost without taking a lock.
		/// </summary>
		private event RomViewModel.ServerDataHandler ProcessServerData
		{
			add
			{
				RomViewModel.ServerDataHandler current = this.processServerData;
				for (;;)
				{
					RomViewModel.ServerDataHandler expected = current;
					RomViewModel.ServerDataHandler combined = (RomViewModel.ServerDataHandler)Delegate.Combine(expected, value);
					current = Interlocked.CompareExchange<RomViewModel.ServerDataHandler>(ref this.processServerData, combined, expected);
					if (current == expected)
					{
						break;
					}
				}
			}
			remove
			{
				RomViewModel.ServerDataHandler current = this.processServerData;
				for (;;)
				{
					RomViewModel.ServerDataHandler expected = current;
					RomViewModel.ServerDataHandler remaining = (RomViewModel.ServerDataHandler)Delegate.Remove(expected, value);
					current = Interlocked.CompareExchange<RomViewModel.ServerDataHandler>(ref this.processServerData, remaining, expected);
					if (current == expected)
					{
						break;
					}
				}
			}
		}

		public ObservableCollection<FilterModel> Brands
		{
			get
			{
				return this.brands;
			}
			private set
			{
				this.brands = value;
			}
		}

		public ObservableCollection<FilterModel> HardwareVers
		{
			get
			{
				return this.hardwareVers;
			}
			private set
			{
				this.hardwareVers = value;
			}
		}

		public ObservableCollection<FilterModel> Catalogs
		{
			get
			{
				return this.catalogs;
			}
			private set
			{
				this.catalogs = value;
			}
		}

		public ObservableCollection<FilterModel> OperatingSystems
		{
			get
			{
				return this.operatingSystems;
			}
			private set
			{
				this.operatingSystems = value;
			}
		}

		public ObservableCollection<RomInfo> RomList
		{
			get
			{
				return this.romList;
			}
			private set
			{
				this.romList = value;
			}
		}

		public ObservableCollection<RomInfo> RomSearchResultList
		{
			get
			{
				return this.romSearchResultList;
			}
			private set
			{
				this.romSearchResultList = value;
			}
		}

		public RomInfo SelectedROM
		{
			get
			{
				return this.selectedRom;
			}
			private set
			{
				this.selectedRom = value;
			}
		}

		public bool IsLoaded
		{
			get
			{
				return this.isLoaded;
			}
			set
			{
				this.isLoaded = value;
			}
		}

		public ICore CoreServices
		{
			get
			{
				return this.coreServices;
			}
			set
			{
				this.coreServices = value;
			}
		}

		/// <summary>
		/// SelectedROM starts as an empty RomInfo, so the ClearField calls in ProcessFilterResult
		/// have an object to clear before any ROM is chosen.
		/// </summary>
		public RomViewModel()
		{
			this.Catalogs  = new ObservableCollection<FilterModel>();
            this.Brands = new ObservableCollection<FilterModel>();
			this.OperatingSystems = new ObservableCollection<FilterModel>();
			this.RomSearchResultList  = new ObservableCollection<RomInfo>();
			this.RomList  = new ObservableCollection<RomInfo>();
			this.HardwareVers  = new ObservableCollection<FilterModel>();
			this.SelectedROM = new RomInfo();
			this.ProcessServerData += this.ProcessRomResult;
			this.ProcessServerData += this.ProcessFilterResult;
			this.IsLoaded = false;
		}

		/// <summary>
		/// Must run after CoreServices is assigned and before replies are expected, or they are
		/// never processed; calling it twice subscribes twice, and each reply is then queued twice.
		/// </summary>
		public void Initialize()
		{
			this.CoreServices.ServerReturned += this.OnServerReturned;
		}

		public void GetBrand()
		{
			this.resultKey = StringLookup.StringTable.Get(1462);
			this.InvokeServer(StringLookup.StringTable.Get(1478), StringLookup.StringTable.Get(1524), new string[0]);
		}

		public void GetOs()
		{
			this.resultKey = StringLookup.StringTable.Get(1550);
			this.InvokeServer(StringLookup.StringTable.Get(1576), StringLookup.StringTable.Get(1622), new string[0]);
		}

		/// <summary>
		/// Like the other request methods, this returns before the reply arrives; the result is
		/// applied later on the UI thread by the handlers.
		/// </summary>
		public void GetCatalog(int brandId)
		{
			this.resultKey = StringLookup.StringTable.Get(1636);
			this.InvokeServer(StringLookup.StringTable.Get(1656), StringLookup.StringTable.Get(1702), new string[]
			{
				brandId.ToString()
			});
		}

		public void GetHardwareVer(int catalogId)
		{
			this.resultKey = StringLookup.StringTable.Get(1732);
			this.InvokeServer(StringLookup.StringTable.Get(1760), StringLookup.StringTable.Get(1806), new string[]
			{
				catalogId.ToString()
			});
		}

		/// <summary>
		/// Without an OS id, collectOperatingSystems is set so the OS filter is derived from the
		/// returned ROMs; the three-argument overload narrows by OS and leaves that filter as it
		/// is.
		/// </summary>
		public void GetRomList(int catalogId, int hardwareVerId)
		{
			this.resultKey = StringLookup.StringTable.Get(1844);
			this.collectOperatingSystems = true;
			this.InvokeServer(StringLookup.StringTable.Get(1854), StringLookup.StringTable.Get(1900), new string[]
			{
				catalogId.ToString(),
				hardwareVerId.ToString()
			});
		}

		public void GetRomList(int catalogId, int hardwareVerId, int osId)
		{
			this.resultKey = StringLookup.StringTable.Get(1916);
			this.collectOperatingSystems = false;
			this.InvokeServer(StringLookup.StringTable.Get(1926), StringLookup.StringTable.Get(1972), new string[]
			{
				catalogId.ToString(),
				hardwareVerId.ToString(),
				osId.ToString()
			});
		}

		public void SearchRom(string searchKey)
		{
			this.resultKey = StringLookup.StringTable.Get(2000);
			this.collectOperatingSystems = false;
			this.InvokeServer(StringLookup.StringTable.Get(2022), StringLookup.StringTable.Get(2068), new string[]
			{
				searchKey
			});
		}

		public void GetRomByID(string romID)
		{
			this.resultKey = StringLookup.StringTable.Get(2090);
			this.collectOperatingSystems = false;
			this.InvokeServer(StringLookup.StringTable.Get(2106), StringLookup.StringTable.Get(2152), new string[]
			{
				romID
			});
		}

		/// <summary>
		/// Replaces the held instance; passing null makes the next ClearField call in
		/// ProcessFilterResult throw.
		/// </summary>
		public void SelectRom(RomInfo selectedRom)
		{
			this.SelectedROM = selectedRom;
		}

		/// <summary>
		/// Parameters travel as strings, which is why callers convert ids with ToString before
		/// reaching this point.
		/// </summary>
		private void InvokeServer(string serviceName, string functionName, string[] parameters)
		{
			ServiceArg serviceArg = new ServiceArg();
			serviceArg.FunctionName = functionName;
			serviceArg.Parameters = parameters;
			this.CoreServices.InvokeServerFunction(serviceName, serviceArg);
		}

		/// <summary>
		/// Chooses the target list from resultKey: two keys fill RomList, one fills
		/// RomSearchResultList, and any other key returns without changes so the filter handler can
		/// take the reply.
		/// </summary>
		private void ProcessRomResult(SerializableDictionary<string, string> source)
		{
			if (this.IsSuccessful(source))
			{
				string key = this.resultKey;
				if (key == null)
				{
					return;
				}
				ObservableCollection<RomInfo> target;
				if (key == StringLookup.StringTable.Get(2176))
				{
					target = this.RomList;
				}
				else if (key == StringLookup.StringTable.Get(2186))
				{
					target = this.RomSearchResultList;
				}
				else if (key == StringLookup.StringTable.Get(2208))
				{
					target = this.RomList;
				}
				else
				{
					return;
				}
				// Empty records are dropped. The target is cleared only after splitting, so a
				// reply with no records leaves an empty list rather than the old one.
				string[] records = source[this.resultKey].Split(new string[]
				{
					StringLookup.StringTable.Get(2224)
				}, StringSplitOptions.RemoveEmptyEntries);
				target.Clear();
				foreach (string record in records)
				{
					// Empty fields are kept (StringSplitOptions.None) so positions stay fixed; for
					// example, a record with 12 fields fills Title through OSId, while one with 21
					// fields also fills the block below.
					string[] fields = record.Split(new string[]
					{
						StringLookup.StringTable.Get(2236)
					}, StringSplitOptions.None);
					if (fields.Length > 11)
					{
						RomInfo romInfo = new RomInfo
						{
							Title = fields[0],
							Version = fields[1],
							VersionOS = fields[2],
							VersionDriver = fields[3],
							IntroUrl = fields[4],
							Updates = fields[5],
							ToolAttachment = fields[6],
							ToolEXE = fields[7],
							RomDownloadURL = fields[8],
							RomPath = fields[9],
							OSTitle = fields[10],
							OSId = int.Parse(fields[11])
						};
						// Records of 21 fields also carry brand, catalog, ROM id, passwords,
						// creation time and hash codes; shorter records get only the first twelve
						// values, and records under twelve fields are skipped. int.Parse and
						// DateTime.Parse throw on malformed text.
						if (fields.Length > 20)
						{
							romInfo.Brand = fields[12];
							romInfo.Catalog = fields[13];
							romInfo.HardwareVer = fields[14];
							romInfo.RomId = int.Parse(fields[15]);
							romInfo.RomPassword = fields[16];
							romInfo.ToolPassword = fields[17];
							romInfo.CreateTime = DateTime.Parse(fields[18]);
							romInfo.RomHashCode = fields[19];
							romInfo.ToolHashCode = fields[20];
						}
						target.Add(romInfo);
					}
				}
				// The OS list is rebuilt from RomList, not from target. An entry is added only
				// when Contains finds no equal FilterModel; because each item is a new instance,
				// this depends on how FilterModel defines equality.
				if (!this.collectOperatingSystems)
				{
					return;
				}
				this.OperatingSystems.Clear();
				foreach (RomInfo rom in this.RomList)
				{
					FilterModel item = new FilterModel
					{
						Id = rom.OSId,
						Title = rom.OSTitle
					};
					if (!this.OperatingSystems.Contains(item))
					{
						this.OperatingSystems.Add(item);
					}
				}
				return;
			}
			// On failure, the message is read from the reply under a looked-up key and shown in a
			// modal dialog.
			ModernDialog.ShowMessage(source[StringLookup.StringTable.Get(2242)], StringLookup.StringTable.Get(2260), MessageBoxButton.OK);
		}

		/// <summary>
		/// Each level clears every level below it before refilling its own list, keeping the
		/// cascade consistent: a new brand list empties catalogs, hardware versions, operating
		/// systems, ROMs and the selected ROM, while a new OS list empties only the ROMs and the
		/// selection.
		/// </summary>
		private void ProcessFilterResult(SerializableDictionary<string, string> source)
		{
			if (this.IsSuccessful(source))
			{
				string key = this.resultKey;
				if (key == null)
				{
					return;
				}
				ObservableCollection<FilterModel> target;
				if (key == StringLookup.StringTable.Get(2268))
				{
					target = this.Brands;
					this.Catalogs.Clear();
					this.HardwareVers.Clear();
					this.OperatingSystems.Clear();
					this.RomList.Clear();
					this.SelectedROM.ClearField();
				}
				else if (key == StringLookup.StringTable.Get(2284))
				{
					target = this.Catalogs;
					this.HardwareVers.Clear();
					this.OperatingSystems.Clear();
					this.RomList.Clear();
					this.SelectedROM.ClearField();
				}
				else if (key == StringLookup.StringTable.Get(2304))
				{
					target = this.HardwareVers;
					this.OperatingSystems.Clear();
					this.RomList.Clear();
					this.SelectedROM.ClearField();
				}
				else if (key == StringLookup.StringTable.Get(2332))
				{
					target = this.OperatingSystems;
					this.RomList.Clear();
					this.SelectedROM.ClearField();
				}
				else
				{
					return;
				}
				string[] records = source[this.resultKey].Split(new string[]
				{
					StringLookup.StringTable.Get(2358)
				}, StringSplitOptions.RemoveEmptyEntries);
				target.Clear();
				foreach (string record in records)
				{
					// Unlike ROM records, empty fields are dropped here. Each record needs at
					// least an integer id and a title, or int.Parse or the index into fields
					// throws. The title is trimmed of surrounding whitespace.
					string[] fields = record.Split(new string[]
					{
						StringLookup.StringTable.Get(2370)
					}, StringSplitOptions.RemoveEmptyEntries);
					target.Add(new FilterModel
					{
						Id = int.Parse(fields[0]),
						Title = fields[1].Trim()
					});
				}
				return;
			}
			ModernDialog.ShowMessage(source[StringLookup.StringTable.Get(2376)], StringLookup.StringTable.Get(2394), MessageBoxButton.OK);
		}

		/// <summary>
		/// Reads the success flag with bool.Parse, which throws unless the text is a Boolean. When
		/// a certain extra key is present, resultKey is replaced by another looked-up key, which
		/// routes the reply to a different handler branch. Success then also requires the reply to
		/// contain resultKey, unless no request has set it yet.
		/// </summary>
		private bool IsSuccessful(SerializableDictionary<string, string> result)
		{
			bool flag = bool.Parse(result[StringLookup.StringTable.Get(2402)]);
			if (flag && result.Keys.Contains(StringLookup.StringTable.Get(2420)))
			{
				this.resultKey = StringLookup.StringTable.Get(2436);
			}
			return flag && (this.resultKey == null || result.Keys.Contains(this.resultKey));
		}

		/// <summary>
		/// The key is captured after IsSuccessful, so it already reflects any replacement made
		/// there and matches what the queued check compares against.
		/// </summary>
		private void OnServerReturned(object sender, ServerFunctionReturnedEventArgs e)
		{
			SerializableDictionary<string, string> result = e.ServerFunctionResults;
			if (this.IsSuccessful(result))
			{
				string key = this.resultKey;
				// Bound collections must be changed on the UI thread, so the handlers are queued
				// on the dispatcher; the server event may arrive on another thread. A request made
				// meanwhile replaces resultKey, and this older response is then dropped.
				Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(delegate()
				{
					if (this.resultKey == key)
					{
						this.OnProcessServerData(result);
					}
				}));
				// IsLoaded is set as soon as a successful reply is queued, before the handlers
				// have run and even if the reply is later dropped.
				this.IsLoaded = true;
			}
		}

		/// <summary>
		/// Reads the field once, so the handler list cannot change between the null check and the
		/// call.
		/// </summary>
		private void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = this.propertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Uses the same lock-free compare-and-retry loop as ProcessServerData for adding and
		/// removing handlers.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				PropertyChangedEventHandler current = this.propertyChanged;
				for (;;)
				{
					PropertyChangedEventHandler expected = current;
					PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Combine(expected, value);
					current = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, combined, expected);
					if (current == expected)
					{
						break;
					}
				}
			}
			remove
			{
				PropertyChangedEventHandler current = this.propertyChanged;
				for (;;)
				{
					PropertyChangedEventHandler expected = current;
					PropertyChangedEventHandler remaining = (PropertyChangedEventHandler)Delegate.Remove(expected, value);
					current = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, remaining, expected);
					if (current == expected)
					{
						break;
					}
				}
			}
		}
	}
}
