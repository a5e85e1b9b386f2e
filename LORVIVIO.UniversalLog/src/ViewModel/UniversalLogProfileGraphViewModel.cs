/*
 * Turns profiling log entries into label-and-milliseconds pairs for a chart. The constructor
 * copies the static GlobalViewModels reference, so that list must be assigned before an instance
 * is created; a null list yields empty data. GetDefaultList and GetConglomeratedList both pair
 * each closing profiling entry with the most recently opened one through a stack. The first keeps
 * every span separately, while the second sums the spans per message. SetDataView picks one of
 * them by index and publishes the result through GraphData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace LORVIVIO.UniversalLog.ViewModel
{
    public class UniversalLogProfileGraphViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The values line up by position with ViewSelectionTypeNames, so SetDataView compares an
        /// index into that list against these cases.
        /// </summary>
        public enum ViewSelectionEnum
        {
            DEFAULT_BAR_CHART,

            CONGLOMERATED_BAR_CHART,

            DEFAULT_PIE_CHART
        }

        private List<UniversalLogComponentViewModel> viewModels;

        /// <summary>
        /// Current chart data; SetDataView replaces it and raises GraphData.
        /// </summary>
        public List<KeyValuePair<string, int>> Data;

        /// <summary>
        /// Read once in the constructor, so reassigning it later does not change the list an
        /// existing instance holds.
        /// </summary>
        public static List<UniversalLogComponentViewModel> GlobalViewModels;

        public ObservableCollection<String> ViewSelectionTypes { get; private set; }

        public String SelectedViewType { get; set; }
        
        public List<String> ViewSelectionTypeNames = new List<String>()
        {
            "Bar Chart",
            "Conglomerated Bar Chart",
            "Pie Chart"
        };

        public List<KeyValuePair<string, int>> GraphData
        {
            get { return this.Data; }
        }

        public string SelectedViewTypes { get; private set; }

        public UniversalLogProfileGraphViewModel()
        {
            viewModels = GlobalViewModels;

            // The first data shown is the per-message totals.
            Data = GetConglomeratedList();
            this.ViewSelectionTypes = new ObservableCollection<string>();
            foreach (String name in this.ViewSelectionTypeNames)
            {
                this.ViewSelectionTypes.Add(name);
            }
            // Starts on the first name, "Bar Chart".
            SelectedViewType = this.ViewSelectionTypeNames[0];
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Assigns the value and raises PropertyChanged once per given name, but does nothing when
        /// the default comparer finds the values equal; for lists, that comparer checks references.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, params string[] names)
        {
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                if (names != null)
                {
                    foreach (string name in names)
                    {
                        handler(this, new PropertyChangedEventArgs(name));
                    }
                }
            }
        }

        /// <summary>
        /// Indexes 0 and 2 both use the per-span list and index 1 uses the per-message totals; any
        /// other index publishes an empty list. Each branch builds a new list, so the reference
        /// check in SetProperty passes and GraphData is raised.
        /// </summary>
        public void SetDataView(int index)
        {
            List<KeyValuePair<string, int>> collection = new List<KeyValuePair<string, int>>();
            if (index == (int)ViewSelectionEnum.DEFAULT_BAR_CHART)
            {
                collection = GetDefaultList();
            }
            else if (index == (int)ViewSelectionEnum.CONGLOMERATED_BAR_CHART)
            {
                collection = GetConglomeratedList();
            }
            else if (index == (int)ViewSelectionEnum.DEFAULT_PIE_CHART)
            {
                collection = GetDefaultList();
            }

            SetProperty(ref this.Data, collection, "GraphData");
        }

        /// <summary>
        /// Structured to keep track of element timing ids.
        /// </summary>
        private struct ProfileData
        {
            /// <summary>
            /// The data identifier.
            /// </summary>
            public string Message;

            /// <summary>
            /// The length profiled.
            /// </summary>
            public int TotalMilliseconds;

            /// <summary>
            /// The unique identifier. This is used to make legend items unique as conglomeration is not being used.
            /// </summary>
            public int UniqueIdentifier;

            /// <summary>
            /// Constructor
            /// </summary>
            public ProfileData(string message, int totalMilliseconds)
            {
                this.Message = message;
                this.TotalMilliseconds = totalMilliseconds;
                // Starts at zero; GetDefaultList raises it to the number of earlier spans with the
                // same message.
                this.UniqueIdentifier = 0;
            }
        }

        /// <summary>
        /// Get the Default List.
        /// </summary>
        private List<KeyValuePair<string, int>> GetDefaultList()
        {
            // A missing source list gives an empty chart.
            if (viewModels == null)
            {
                return new List<KeyValuePair<string, int>>();
            }

            List<ProfileData> pData = new List<ProfileData>();

            // Open entries wait here, and an end entry closes the most recently opened one, so
            // nested spans pair inner-first.
            Stack<ProfilingViewModel> profileStack = new Stack<ProfilingViewModel>();

            foreach (UniversalLogComponentViewModel v in viewModels)
            {
                if (v.ComponentType == UniversalLogComponentTypes.Profiling)
                {
                    // The cast assumes that each entry reporting the Profiling type is a
                    // ProfilingViewModel.
                    ProfilingViewModel pVm = (ProfilingViewModel)v;
                    if (!pVm.IsProfileEnd)
                    {
                        profileStack.Push(pVm);
                    }
                    else
                    {
                        // An end entry with nothing open is skipped, and opens that are never
                        // closed are dropped when the loop ends.
                        if (profileStack.Count > 0)
                        {
                            // Pop off last!
                            ProfilingViewModel lastPvm = profileStack.Pop();

                            // Add the data!
                            TimeSpan ts = v.DateTime - lastPvm.DateTime;
                            // The cast to int drops fractional milliseconds, so a 12.7 ms span
                            // counts as 12.
                            ProfileData pD = new ProfileData(lastPvm.Message, (int)ts.TotalMilliseconds);

                            // Counts the earlier spans with the same message, so three Load spans
                            // are labelled "Load 0", "Load 1" and "Load 2" below.
                            for (int i = 0; i < pData.Count; i++)
                                {
                                    ProfileData pdat = pData[i];
                                    if (pdat.Message == lastPvm.Message)
                                    {
                                        pD.UniqueIdentifier = pD.UniqueIdentifier + 1;
                                    }                                    
                                }

                            pData.Add(pD);
                        }
                    }
                }
            }

            List<KeyValuePair<string, int>> retData = new List<KeyValuePair<string, int>>();
            foreach (ProfileData p in pData)
            {
                // The label joins the message and the counter with a space, so each bar or slice
                // gets a distinct key.
                retData.Add(new KeyValuePair<string, int>(string.Format("{0} {1}", p.Message, p.UniqueIdentifier), p.TotalMilliseconds));
            }
            return retData;
        }

        /// <summary>
        /// Get the Conglomerated List.
        /// </summary>
        private List<KeyValuePair<string, int>> GetConglomeratedList()
        {
            if (viewModels == null)
            {
                return new List<KeyValuePair<string, int>>();
            }

            List<ProfileData> pData = new List<ProfileData>();
            
            Stack<ProfilingViewModel> profileStack = new Stack<ProfilingViewModel>();

            foreach (UniversalLogComponentViewModel v in viewModels)
            {
                if (v.ComponentType == UniversalLogComponentTypes.Profiling)
                {
                    ProfilingViewModel pVm = (ProfilingViewModel)v;
                    if (!pVm.IsProfileEnd)
                    {
                        profileStack.Push(pVm);
                    }
                    else
                    {
                        if (profileStack.Count > 0)
                        {
                            // Pop off last!
                            ProfilingViewModel lastPvm = profileStack.Pop();

                            // Add the data!
                            TimeSpan ts = v.DateTime - lastPvm.DateTime;

                            // Spans with the same message are summed into one entry; for example,
                            // two Load spans of 10 ms and 5 ms give the single pair ("Load", 15).
                            bool dataExists = false;
                            for (int i = 0; i < pData.Count; i++)
                            {
                                ProfileData pdat = pData[i];
                                if (pdat.Message == lastPvm.Message)
                                {
                                    pdat.TotalMilliseconds += (int)ts.TotalMilliseconds;
                                    // ProfileData is a struct, so the changed copy must be written
                                    // back into the list for the sum to stick.
                                    pData[i] = pdat;
                                    dataExists = true;
                                    break;
                                }
                            }

                            if (!dataExists)
                            {
                                pData.Add(new ProfileData(lastPvm.Message, (int)ts.TotalMilliseconds));
                            }
                        }
                    }
                }
            }

            List<KeyValuePair<string, int>> retData = new List<KeyValuePair<string, int>>();
            foreach (ProfileData p in pData)
            {
                // Keys here are plain messages, which are already unique because matching spans
                // were merged.
                retData.Add(new KeyValuePair<string, int>(p.Message, p.TotalMilliseconds));
            }

            return retData;
        }
    }
} // LORVIVIO.UniversalLog.ViewModel namespace
