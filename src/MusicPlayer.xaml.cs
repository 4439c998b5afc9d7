 /*
  * - On a number of the event handlers, there are params in the methods that are not 
  * used but retained for future use if required 
  */

#pragma warning disable 1591

using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml;
using System.Diagnostics;
using MediaSources;

namespace MediaPlayerControl {
    public sealed partial class MusicPlayer : UserControl  {

        /// <summary>
        /// The MediaElement is created in the constructor rather than in the markup. Its buffering,
        /// opened and ended events drive the isLoading flag, the title label and the automatic move
        /// to the next track.
        /// </summary>
        private System.Windows.Controls.MediaElement mediaelement;
        /// <summary>
        /// Play starts the timer and Stop halts it. Each second its tick takes the track's duration
        /// into the slider's Maximum once, and moves the slider to the element's position.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer mediatimer;

        /// <summary>
        /// Play sets isPlaying and Stop clears it. ScrollCurrentIntoView acts only while isPlaying
        /// or isPaused is true, and Back and Next seek only while isPlaying is true.
        /// </summary>
        private bool isPlaying;
        private bool isPaused;
        /// <summary>
        /// NextTrackExist, PrevTrackExist and AssignNextTrack read isRepeat. When it is true, the
        /// internal playlist wraps past its start track instead of ending there.
        /// </summary>
        private bool isRepeat;
        /// <summary>
        /// Picks which list NowPlayingIndex points into: RandomPlaying when true and NowPlaying
        /// when false. randomButton_Click flips it and remaps the index to the same track in the
        /// other list.
        /// </summary>
        private bool isRandom;

        public MediaElement MediaElement {
            get { return mediaelement; }
            set { mediaelement = value; }
        }

        /* this allows the host of the control to be notified whenever the MediaPlayerControl is working and the type of work it is doing */

        /// <summary>
        /// Play and mediaelement_MediaOpened check it for null and invoke it with the shared busy
        /// and complete argument objects.
        /// </summary>
        public event EventHandler<SourceWorkingEventArgs> SourceWorking;

        /* instantiate busy and complete */ 
        SourceWorkingEventArgs busy = new SourceWorkingEventArgs() { IsBusy = true };
        /// <summary>
        /// These two argument objects are reused for every notification, so a handler that keeps a
        /// reference to one sees the same instance each time.
        /// </summary>
        SourceWorkingEventArgs complete = new SourceWorkingEventArgs() { IsBusy = false };

        /// <summary>
        /// The three handlers are built once in the constructor and kept in fields. This lets the
        /// CoverListView setter detach from the old view exactly the delegates it attached, before
        /// it attaches them to the new view.
        /// </summary>
        private EventHandler<MediaEventArgs> cfItemSelected;
        private EventHandler<MediaEventArgs> cfItemLaunched;
		private EventHandler<MediaEventArgs> cfItemPauseLaunched;

        /// <summary>
        /// A single Random instance serves both the shuffle and the random track picks. On the .NET
        /// Framework, new instances created in quick succession can share a time-based seed and
        /// produce the same sequence.
        /// </summary>
        private Random randomGen = new Random();

        /// <summary>
        /// Every track movement goes through this view: next and previous items, random picks,
        /// playing state and scrolling. Apart from PopulateNowPlaying, the members here that use it
        /// do not check it for null, so a view must be set before playback starts.
        /// </summary>
        private IMediaListView coverListView;

        /* this allows a host of the control to set the cover tile list view which will be used to view and select the music files for the player */
        public IMediaListView CoverListView { 
            get { return coverListView; }
            set { 
                // Detaches the handlers from the previous view first, so a replaced view can no
                // longer drive this player.
                if (coverListView != null){ 
                    coverListView.ItemPauseLaunched -= cfItemPauseLaunched; 
                    coverListView.ItemLaunched -= cfItemLaunched; 
                    coverListView.ItemSelected -= cfItemSelected; 
                    coverListView = null; 
                }
                // The value must not be null, because the lines below subscribe to its events
                // right away.
                coverListView = value; 
                coverListView.ItemSelected += cfItemSelected; 
                coverListView.ItemLaunched += cfItemLaunched;
				coverListView.ItemPauseLaunched += cfItemPauseLaunched;
            } 
        }

        /// <summary>
        /// Holds tracks in list order. For a playlist view it is a copy of all the items. Otherwise
        /// it starts with only the selected item and grows one track at a time: AssignNextTrack
        /// appends and AssignPrevTrack inserts at the front.
        /// </summary>
        private List<MediaData> NowPlaying;
        /// <summary>
        /// Current position. It indexes RandomPlaying when isRandom is true and NowPlaying when it
        /// is false.
        /// </summary>
        private int NowPlayingIndex;
        /// <summary>
        /// Index that playback began at. With the internal playlist and no repeat, moving forward
        /// onto this index again ends the list.
        /// </summary>
        private int NowPlayingStart;
        /// <summary>
        /// For a playlist view this is a shuffled copy of NowPlaying. For other views it collects
        /// the randomly picked tracks in the order they were picked.
        /// </summary>
        private List<MediaData> RandomPlaying;
        /// <summary>
        /// Start index within RandomPlaying. It plays the same role for shuffled playback that
        /// NowPlayingStart plays for ordered playback.
        /// </summary>
        private int RandomPlayingStart;

        /// <summary>
        /// The node set from the most recent language lookup in RetrieveCultureInfo. Each lookup
        /// overwrites it.
        /// </summary>
        XmlNodeList m_nodesList = null;

        XmlDocument xdoc = new XmlDocument();

        /// <summary>
        /// Each button image has an inactive, an active and a rollover variant. The play button's
        /// mouse handlers compare playButtonImage.Source by reference against these fields, so the
        /// same instances must be reused rather than recreated.
        /// </summary>
        BitmapImage PrevInact;
        BitmapImage PrevAct;
        BitmapImage PrevHover;

        BitmapImage BackInact;
        BitmapImage BackAct;
        BitmapImage BackHover;

        BitmapImage PlayInact;
        BitmapImage PlayAct;
        BitmapImage PlayHover;

        BitmapImage PauseAct;
        BitmapImage PauseHover;
        BitmapImage PauseInact;

        BitmapImage StopInact;
        BitmapImage StopAct;
        BitmapImage StopHover;

        BitmapImage NextInact;
        BitmapImage NextAct;
        BitmapImage NextHover;

        BitmapImage ForwardInact;
        BitmapImage ForwardAct;
        BitmapImage ForwardHover;

        BitmapImage RepeatInact;
        BitmapImage RepeatAct;
        BitmapImage RepeatHover;
        /// <summary>
        /// Repeat and random also carry a clicked variant on top of the three shared states.
        /// </summary>
        BitmapImage RepeatClicked;

        BitmapImage RandomInact;
        BitmapImage RandomAct;
        BitmapImage RandomHover;
        BitmapImage RandomClicked;

        BitmapImage ExternalInact;
        BitmapImage ExternalAct;

        /// <summary>
        /// Folder returned by RegistryInfo.CheckWindowsMediaPlayerInstalled. The executable name is
        /// appended to it before each launch, and each launch is skipped if the resulting file does
        /// not exist.
        /// </summary>
        string wmplayerpath;
        /// <summary>
        /// Set by PopulateNowPlaying. When true, navigation wraps within the copied playlist. When
        /// false, it asks the cover view for neighbouring or random items.
        /// </summary>
        bool useInternalPlaylist;

        TimeSpan totaltime;

        /// <summary>
        /// True from Play until mediaelement_MediaOpened or Stop clears it. Buffering events change
        /// the label only while it is true. ListViewItemPauseLaunched stops instead of pausing
        /// while it is true.
        /// </summary>
        bool isLoading = false;

        /// <summary>
        /// Snapshots of the view's CurrentViewTime and CurrentViewContentTime. When the view's
        /// value no longer equals its snapshot, navigation outside a playlist treats the collected
        /// tracks as stale and starts over.
        /// </summary>
        DateTime ListViewOrderTime;
        DateTime ListViewPopulatedTime;

        /// <summary>
        /// Set by the slider drag handlers and cleared when the drag completes. While it is set, the
        /// tick leaves the slider alone and a change of its value seeks the element.
        /// </summary>
        bool SliderPositionIsDragging = false;
        /// <summary>
        /// Set to true by both Play overloads, and cleared by the tick once it has set the slider's
        /// Maximum to the track's duration.
        /// </summary>
        bool SetSliderPositionMaximum = false;

        public MusicPlayer() {

            // Must run first: the lines below add to mediaPlayerPanel and set playButton and
            // labelSelected, and it creates those from the markup.
            this.InitializeComponent();
            /* Instantiate event handlers */
            cfItemSelected = new EventHandler<MediaEventArgs>(ListViewItemSelected);
            cfItemLaunched = new EventHandler<MediaEventArgs>(ListViewItemLaunched); 
			cfItemPauseLaunched = new EventHandler<MediaEventArgs>(ListViewItemPauseLaunched);
            /* Instantiate visual media element */
            mediaelement = new MediaElement();
            mediaelement.Visibility = Visibility.Visible;
            // With Manual behaviour, the element plays, pauses or stops only when those methods
            // are called on it.
            mediaelement.LoadedBehavior = MediaState.Manual;
            mediaelement.BufferingStarted += new RoutedEventHandler(mediaelement_BufferingStarted);
            mediaelement.BufferingEnded += new RoutedEventHandler(mediaelement_BufferingEnded);
            mediaelement.MediaOpened += new RoutedEventHandler(mediaelement_MediaOpened);
            mediaelement.MediaEnded += new RoutedEventHandler(mediaelement_MediaEnded);
            // Added to the panel declared in the markup, so the element becomes part of this
            // control's content.
            mediaPlayerPanel.Children.Add(mediaelement);
            
            /* Instantiate a timer */
            mediatimer = new System.Windows.Threading.DispatcherTimer();
            mediatimer.Interval = TimeSpan.FromSeconds(1);
            mediatimer.Tick += new EventHandler(MediaTimerTick);
            mediatimer.Stop();

            // Both lists start empty, so Play returns without doing anything until
            // PopulateNowPlaying fills them.
            NowPlaying = new List<MediaData>();
            RandomPlaying = new List<MediaData>();

            // Pack URIs load images compiled as resources into the MediaPlayerControl assembly.
            PrevInact = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/PreviousInact.png"));
            PrevAct = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/PreviousAct.png"));
            PrevHover = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/PreviousRollo.png"));

            BackInact = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/BackInact.png"));
            BackAct = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/BackAct.png"));
            BackHover = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/BackRollo.png"));

            PlayInact = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/PlayInact.png"));
            PlayAct = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/PlayAct.png"));
            PlayHover = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/PlayRollo.png"));

            PauseInact = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/PauseInact.png"));
            PauseAct = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/PauseAct.png"));
            PauseHover = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/PauseRollo.png"));

            StopInact = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/StopInact.png"));
            StopAct = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/StopAct.png"));
            StopHover = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/StopRollo.png"));

            NextInact = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/NextInact.png"));
            NextAct = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/NextAct.png"));
            NextHover = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/NextRollo.png"));

            ForwardInact = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/ForwardInact.png"));
            ForwardAct = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/ForwardAct.png"));
            ForwardHover = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/ForwardRollo.png"));

            RepeatInact = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/RepeatInact.png"));
            RepeatAct = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/RepeatAct.png"));
            RepeatHover = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/RepeatRollo.png"));
            RepeatClicked = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/RepeatClicked.png"));
                                  
            RandomInact = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/RandomInact.png"));
            RandomAct = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/RandomAct.png"));
            RandomHover = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/RandomRollo.png"));
            RandomClicked = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/RandomClicked.png"));

            ExternalInact = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/ExternalInact.png"));
            ExternalAct = new BitmapImage(new Uri("pack://application:,,/MediaPlayerControl;component/Resources/ExternalAct.png"));
          
            // Tooltips and label text come from the localized data file through
            // RetrieveCultureInfo. If the file or string is missing, they become empty strings
            // rather than causing an exception.
            playButton.ToolTip = this.RetrieveCultureInfo("playButton");
            ((TextBlock)labelSelected.Content).Text = this.RetrieveCultureInfo("labelSelected");
            labelSelected.ToolTip = this.RetrieveCultureInfo("labelSelected");
                                    

            // The play button starts disabled until PopulateNowPlaying enables it.
            SetButtonsInActive();
            wmplayerpath = RegistryInfo.CheckWindowsMediaPlayerInstalled();
        }

        #region controls

        private void externalButton_Click(object sender, RoutedEventArgs e)
        {
            // Pauses the internal element before handing its current source to the external
            // player.
            mediaelement.Pause();
            string wmpathname = wmplayerpath + "\\wmplayer.exe";
            // If the executable is not at the expected path, the click only pauses.
            if (File.Exists(wmpathname))
            {
                string cmdArgs = "/play" + '\"' + mediaelement.Source.ToString() + '\"';
                Process.Start(wmpathname, cmdArgs);
            }
        }

        public string RetrieveCultureInfo(string nodeName, bool direct = false)
        {
            String nodeContents = String.Empty;
            XmlDocument xdoc = new XmlDocument();
            // The folder name is taken from the second-to-last segment of the CodeBase URI.
            string[] s = Assembly.GetExecutingAssembly().GetName().CodeBase.Split('/');
            XmlNode node;
            string culture = String.Empty;
            try
            {
                // now load the appropriate file based on the name of the application    
                xdoc.Load(System.IO.Path.GetDirectoryName(Directory.GetParent(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath).FullName) + "\\" + s[s.Length - 2] + "\\MediaPlayerControlMusic.dat"); 
                // The language lookup falls back in steps. For example, en-GB with no matching
                // LocalInfo tries the parent culture "en", and if that also fails, it tries en-US.
                if (direct == false)
                {
                    culture = Thread.CurrentThread.CurrentUICulture.Name; // first try the actual language-culture
                    string xpath = "/Package/Tile/LocalInfo[@Lang='" + culture.Trim() + "']";
                    m_nodesList = xdoc.SelectNodes(xpath);
                    if (m_nodesList.Count == 0) // if this fails try the parent culture, e.g. en would be valid if en-GB failed
                    {
                        culture = Thread.CurrentThread.CurrentUICulture.Parent.Name;
                        xpath = "/Package/Tile/LocalInfo[@Lang='" + culture.Trim() + "']";
                        m_nodesList = xdoc.SelectNodes(xpath);
                        if (m_nodesList.Count == 0)
                        {
                            culture = "en-US";
                            xpath = "/Package/Tile/LocalInfo[@Lang='" + culture.Trim() + "']";
                            m_nodesList = xdoc.SelectNodes(xpath);
                        }
                    }
                    // Every LocalInfo for the chosen language is searched, and a later match
                    // overwrites an earlier one, so the last matching String wins.
                    foreach (XmlNode xn in m_nodesList) // within LocalInfo node, there are multiple String nodes
                    {
                        node = xn;
                        if (node.SelectSingleNode("String[@Id='" + nodeName + "']") != null)
                        {
                            nodeContents = node.SelectSingleNode("String[@Id='" + nodeName + "']").InnerText;
                        }
                    }
                }
                else
                {
                    // Direct mode ignores language and takes the first String with this Id
                    // anywhere in the file.
                    if (xdoc.SelectSingleNode("/Package/Tile/LocalInfo/String[@Id='" + nodeName + "']") != null)
                        nodeContents = xdoc.SelectSingleNode("/Package/Tile/LocalInfo/String[@Id='" + nodeName + "']").InnerText;
                }

            }
            catch (ArgumentException ex) { } catch (PathTooLongException ex) { } catch (FileNotFoundException ex) { } catch (UnauthorizedAccessException ex) { } catch (Exception ex) { } 
            // Any exception is swallowed, including a malformed XPath from a name containing a
            // quote. The result is whatever was found before the failure, which is usually an
            // empty string.
            return nodeContents;
        }

        #region disable controls

        /// <summary>
        /// Shows the inactive play image and disables the button. Stop calls this and then
        /// re-enables the button itself.
        /// </summary>
        private void SetButtonsInActive()
        {
            playButtonImage.Source = PlayInact;
            playButton.ToolTip = this.RetrieveCultureInfo("playButton");
            playButton.IsEnabled = false;
        }


        #endregion controls

       /* Private methods and event handlers */        
        private void ListViewItemSelected(object sender, MediaEventArgs e) {
            // Selecting an item only rebuilds the queue and enables the play button; it does not
            // start playback.
            PopulateNowPlaying();
        }

        private void ListViewItemLaunched(object sender, MediaEventArgs e) {
			// Stopping first marks the old item as Selected in the view while the old lists are
			// still in place. PopulateNowPlaying then replaces those lists.
			if (isPlaying)
			{
				Stop();
			}
           
            // Rebuilds the queue from the view's current state before playing, so playback starts
            // from the item just launched.
            PopulateNowPlaying(); // included this to manage instance where ListView is showing Album but Artist is selected
			Play();
        }

		private void ListViewItemPauseLaunched(object sender, MediaEventArgs e)
		{
            // While a track is still loading, this stops playback instead of pausing it.
            if (isLoading) Stop();
            else Pause();
		}

        

        /// <summary>
        /// Has two modes. For a playlist view, it copies every item and starts at the selection, or
        /// at 0 if nothing is selected. For any other view, it keeps only the selected item and
        /// snapshots the view's times for later staleness checks. An empty playlist leaves the
        /// previous NowPlaying contents untouched.
        /// </summary>
        private void PopulateNowPlaying() {            
            if (coverListView == null)
                return;
            if (coverListView.CurrentViewIsPlaylist) { // use the local playing list and not the external list
                useInternalPlaylist = true;
                if (coverListView.ListViewObject.Items.Count > 0) {
                    NowPlaying.Clear();
                    for (int i = 0; i < coverListView.ListViewObject.Items.Count; i++)
                        NowPlaying.Add((MediaData)coverListView.ListViewObject.Items[i]);
                }
                if (coverListView.ListViewObject.SelectedIndex >= 0)
                    NowPlayingIndex = coverListView.ListViewObject.SelectedIndex;
                else
                    NowPlayingIndex = 0;
            }
            else {
                useInternalPlaylist = false;
                // These snapshots let AssignNextTrack and AssignPrevTrack detect whether the view
                // has been reordered or repopulated since this point.
                ListViewOrderTime = coverListView.CurrentViewTime;  // set for both Random and non Random
                ListViewPopulatedTime = coverListView.CurrentViewContentTime;  // set for both Random and non Random
                NowPlaying.Clear();
                NowPlaying.Add((MediaData)coverListView.ListViewObject.SelectedItem);
                NowPlayingIndex = 0;
            }
            SetCurrentSelectedLabel(NowPlaying[NowPlayingIndex]);
            // Any earlier shuffle is discarded. In random mode, the shuffle is rebuilt from the
            // new NowPlaying, and the index and start move to the same track in it.
            RandomPlaying.Clear();
            RandomPlayingStart = 0;
            if(isRandom) {
                PopulateRandomPlaying();
                RandomPlayingStart = NowPlayingIndex = RandomPlaying.IndexOf(NowPlaying[NowPlayingIndex]);
            }
            playButtonImage.Source = PlayAct;
            playButton.IsEnabled = true;
            // Recorded after the index is chosen, so wrap detection stops when playback returns to
            // this track. Example: with four tracks starting at 2 and no repeat, forward goes 3,
            // then 0, then 1, and the next step reaches 2 and reports no further track.
            NowPlayingStart = NowPlayingIndex;
        }
        private void MediaTimerTick(object sender, EventArgs e) {
            if (SetSliderPositionMaximum && mediaelement.NaturalDuration.HasTimeSpan) {
                totaltime = mediaelement.NaturalDuration.TimeSpan;
                sliderPosition.Maximum = totaltime.TotalSeconds;
                SetSliderPositionMaximum = false;
            }
            if (!SliderPositionIsDragging)
                sliderPosition.Value = mediaelement.Position.TotalSeconds;
        }
        /* Reports on whether the player is playing or paused */
        public bool IsPlaying { get { return isPlaying; } }
        public bool IsPaused { get { return isPaused; } }

        /* Helper function to set the selected label */
        private void SetCurrentSelectedLabel(MediaData media) {
            SetCurrentSelectedLabel(media.Artist, media.Album, media.Title);
        }
        /// <summary>
        /// Joins the non-empty parts with " / ", title first. For example, title "Song", an empty
        /// album and artist "Band" give "Song / Band". Without a title, it shows only the album, or
        /// else only the artist, never both.
        /// </summary>
        private void SetCurrentSelectedLabel(String Artist, String Album, String Title) {
            String labelString = "";
            if (!String.IsNullOrEmpty(Title) && !String.IsNullOrEmpty(Album) && !String.IsNullOrEmpty(Artist))
                labelString = Title + " / " + Album + " / " + Artist;
            else if (!String.IsNullOrEmpty(Title) && !String.IsNullOrEmpty(Artist))
                labelString = Title + " / " + Artist;
            else if (!String.IsNullOrEmpty(Title) && !String.IsNullOrEmpty(Album))
                labelString = Title + " / " + Album;
            else if (!String.IsNullOrEmpty(Title))
                labelString = Title;
            else if (!String.IsNullOrEmpty(Album))
                labelString = Album;
            else if (!String.IsNullOrEmpty(Artist))
                labelString = Artist;
            else
                labelString = "";
            ((TextBlock)labelSelected.Content).Text = labelString;
            // The tooltip repeats the label so that text cut off in the label can still be read in
            // full.
            labelSelected.ToolTip = labelString;
        }

        private void mediaelement_BufferingEnded(object sender, RoutedEventArgs e) {
            // Ending a buffer while still loading runs the same completion path as MediaOpened.
            // That clears isLoading and restores the track label.
            if (isLoading)
                mediaelement_MediaOpened(this, null);
        }

        private void mediaelement_BufferingStarted(object sender, RoutedEventArgs e) {
            // Only during loading. Once MediaOpened clears isLoading, later buffering leaves the
            // track label alone.
            if (isLoading)
                ((TextBlock)labelSelected.Content).Text = this.RetrieveCultureInfo("labelSelectedBuffering");
        }

        /// <summary>
        /// Takes the track at NowPlayingIndex from whichever list the mode selects. If that list is
        /// empty, it returns before any state changes. Each track's File must form an absolute URI,
        /// or the Uri constructor throws.
        /// </summary>
        public void Play() {
            Uri play_uri = null;
            if (isRandom) {
                if (RandomPlaying.Count > 0)
                    play_uri = new Uri(RandomPlaying[NowPlayingIndex].File);
            }
            else {
                if (NowPlaying.Count > 0)
                    play_uri = new Uri(NowPlaying[NowPlayingIndex].File);
            }
            if (play_uri == null)
                return;

            // Busy is raised here and complete at the end of the method, so the host sees a
            // matching pair within one call. MediaOpened may raise complete again later.
            isLoading = true;
            ((TextBlock)labelSelected.Content).Text = this.RetrieveCultureInfo("labelSelectedLoading");
            if (SourceWorking != null)
                this.SourceWorking(this, busy);
            SetSliderPositionMaximum = true;
            isPlaying = true;            
            isPaused = false;
            mediatimer.Start();

            // The element opens and plays the track. MediaOpened clears isLoading, and MediaEnded
            // moves on to the next track.
            mediaelement.Source = play_uri;
            mediaelement.Play();
            if (isRandom)
                coverListView.SetItemPlayingState(RandomPlaying[NowPlayingIndex], PlayingStateType.Playing);
            else
                coverListView.SetItemPlayingState(NowPlaying[NowPlayingIndex], PlayingStateType.Playing);
            SetCurrentSelectedLabel(isRandom ? RandomPlaying[NowPlayingIndex] : NowPlaying[NowPlayingIndex]);
            if(SourceWorking!=null)
                this.SourceWorking(this, complete);
        }

        /// <summary>
        /// The argument is used only when the list selected by the mode is empty. Otherwise it is
        /// replaced by the current track, as in the overload without parameters.
        /// </summary>
        public void Play(Uri play_uri) {
            if (isRandom) {
                if (RandomPlaying.Count > 0)
                    play_uri = new Uri(RandomPlaying[NowPlayingIndex].File);
            }
            else {
                if (NowPlaying.Count > 0)
                    play_uri = new Uri(NowPlaying[NowPlayingIndex].File);
            }
            if (play_uri == null)
                return;

            isLoading = true;
            ((TextBlock)labelSelected.Content).Text = this.RetrieveCultureInfo("labelSelectedLoading");
            if (SourceWorking != null)
                this.SourceWorking(this, busy);
            SetSliderPositionMaximum = true;
            isPlaying = true;
            isPaused = false;
            mediatimer.Start();

            mediaelement.Source = play_uri;
            mediaelement.Play();

            if (isRandom)
                coverListView.SetItemPlayingState(RandomPlaying[NowPlayingIndex], PlayingStateType.Playing);
            else
                coverListView.SetItemPlayingState(NowPlaying[NowPlayingIndex], PlayingStateType.Playing);
            SetCurrentSelectedLabel(isRandom ? RandomPlaying[NowPlayingIndex] : NowPlaying[NowPlayingIndex]);
            if (SourceWorking != null)
                this.SourceWorking(this, complete);
        }

        /* Media has been loaded and is valid for playback */
        private void mediaelement_MediaOpened(object sender, RoutedEventArgs e) {
            // BufferingEnded also calls this with null arguments, so the method must not read e.
            // It clears loading, tells the host the work is complete, and replaces the loading
            // text with the current track.
            isLoading = false;           
            if (SourceWorking != null)
                this.SourceWorking(this, complete);
            if (isPlaying) {
                if (isRandom)
                    SetCurrentSelectedLabel(RandomPlaying[NowPlayingIndex]);
                else
                    SetCurrentSelectedLabel(NowPlaying[NowPlayingIndex]);
                playButton.IsEnabled = true;
            }

        }

        /* Stop playback and reset buttons/label */
        public void Stop() {
            // Flags are cleared first. If loading was still in progress, the label still shows the
            // loading text, so it is reset to the current track.
            isPlaying = false;
            isPaused = false;
            if (isLoading) {
                isLoading = false;
                if (isRandom)
                    SetCurrentSelectedLabel(RandomPlaying[NowPlayingIndex]);
                else
                    SetCurrentSelectedLabel(NowPlaying[NowPlayingIndex]);
            }
            // The view's playing mark goes back to Selected for the item at the current index. The
            // list selected by the mode must contain that index.
            if (isRandom)
                coverListView.SetItemPlayingState(RandomPlaying[NowPlayingIndex], PlayingStateType.Selected);
            else
                coverListView.SetItemPlayingState(NowPlaying[NowPlayingIndex], PlayingStateType.Selected);
            // SetButtonsInActive disables the button, and the next lines re-enable it with the
            // active image. After Stop, the play button can start playback again.
            SetButtonsInActive();
            playButtonImage.Source = PlayAct;
            playButton.ToolTip = this.RetrieveCultureInfo("playButton");
            playButton.IsEnabled = true;
            // Halts both the one-second timer and the internal element.
            mediatimer.Stop();
            mediaelement.Stop();
        }
        public void Pause() {
            isPaused = true;
            playButtonImage.Source = PlayAct;
            coverListView.SetItemPlayingState(isRandom ? RandomPlaying[NowPlayingIndex] : NowPlaying[NowPlayingIndex], PlayingStateType.Playing);
            playButton.ToolTip = this.RetrieveCultureInfo("playButton");
            mediaelement.Pause();
        }

        /// <summary>
        /// Read from the internal element's position.
        /// </summary>
        public double PositionInSeconds {
            get { return mediaelement.Position.TotalSeconds; }
        }
        /// <summary>
        /// Taken from the internal element. Until media has opened, MediaElement reports Automatic
        /// rather than a time span.
        /// </summary>
        public Duration TotalDuration {
            get { return mediaelement.NaturalDuration; }
        }
        /* Previous Track */
        private void Previous() {
            // Stop runs before AssignPrevTrack moves the index, so the outgoing item is marked
            // Selected at its old position. Play runs only if a track was assigned.
            Stop();
            if (AssignPrevTrack())
                Play();
        }
        /* Next Track */
        private void Forward() {
            // Same order as Previous: the outgoing item is reset first, and playback resumes only
            // when AssignNextTrack supplies a track.
            Stop();
            if (AssignNextTrack())
                Play();
        }

        /* FF */
        private void Next() {
            if (isPlaying) {
                // Seeks the internal element forward three seconds, and only while playing.
                mediaelement.Position += TimeSpan.FromSeconds(3);
            }
        }
        /* Rew */
        private void Back() {
            if (isPlaying) {
                // Seeks the internal element back three seconds, and only while playing.
                mediaelement.Position -= TimeSpan.FromSeconds(3);
            }
        }

        private void mediaelement_MediaEnded(object sender, RoutedEventArgs e) {
                // When a track ends, playback moves on exactly as the forward button does,
                // following the same wrap and stop rules.
                Forward();
        }

        private bool IsListViewOrderValid() {
            // Compares the DateTime snapshot with the view's current value. A difference means the
            // view was reordered after the snapshot.
            return ListViewOrderTime.Equals(coverListView.CurrentViewTime);
        }

        private bool IsListViewValid() {
            // A difference here means the view's content was repopulated after the snapshot.
            return ListViewPopulatedTime.Equals(coverListView.CurrentViewContentTime);
        }

        /// <summary>
        /// Draws a random index from 0 to size-1, since the upper bound of Random.Next is
        /// exclusive. Unless reset_list is set, it redraws while the pick is already in
        /// RandomPlaying, giving up after size redraws. Example: with size 10 and 9 tracks already
        /// played, each draw has a one-in-ten chance, and ten misses return null.
        /// </summary>
        private MediaData GetRandomTrack(bool reset_list) {
            int size = coverListView.ListViewObject.Items.Count; // get the number of items in the list view control
            int loop = 0;
            MediaData next_track = coverListView.GetItem(randomGen.Next(0, size));
            if (!reset_list) { // if reset_list is true then there is no need to search the existing playlist first 
                while (RandomPlaying.Contains(next_track) && loop < size) {
                    next_track = coverListView.GetItem(randomGen.Next(0, size));
                    loop++;
                }
            }
            // The limit bounds the loop but does not guarantee every unplayed item is found,
            // because the draws are random rather than exhaustive.
            if (next_track == null || loop == size) // cannot locate a new media item
                return null; 
            return next_track;
        }


        /// <summary>
        /// Outside a playlist this always reports true, because AssignNextTrack can fetch more
        /// items from the view. Inside a playlist, it checks whether the next index, with wrap,
        /// would land on the start. Example: with three items, start 0 and index 2, n wraps to 0
        /// and the result is false.
        /// </summary>
        private bool NextTrackExist() {
            if (useInternalPlaylist) {
                if (isRepeat)
                    return true;
                int n = NowPlayingIndex + 1;
                if (isRandom) {
                    if (n >= RandomPlaying.Count)
                        n = 0;
                    if (RandomPlaying.Count > 0 && n != RandomPlayingStart)
                        return true;
                }
                else {
                    if (n >= NowPlaying.Count)
                        n = 0;
                    if (NowPlaying.Count > 0 && n != NowPlayingStart)
                        return true;
                }
            }
            else {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inside a playlist, it advances with wrap and reports false on reaching the start without
        /// repeat; the index has moved even then. Outside a playlist, it checks staleness (content
        /// in random mode, order in sequential mode) and fetches a new item when the list is stale
        /// or the index is at the end of the collected tracks.
        /// </summary>
        private bool AssignNextTrack() {
            if (useInternalPlaylist) {
                if (isRandom) {
                    NowPlayingIndex++;
                    if (NowPlayingIndex >= RandomPlaying.Count)
                        NowPlayingIndex = 0;
                    if (isRepeat || NowPlayingIndex != RandomPlayingStart)
                        return true;
                }
                else {
                    NowPlayingIndex++;
                    if (NowPlayingIndex >= NowPlaying.Count)
                        NowPlayingIndex = 0;
                    if (isRepeat || NowPlayingIndex != NowPlayingStart)
                        return true;
                }
            }
            else // determine if cursor is at end of list
            {
                MediaData playing;
                bool resetList = false;
                int Count;
                if (isRandom) {
                    resetList = !IsListViewValid();
                    Count = RandomPlaying.Count;
                }
                else {
                    resetList = !IsListViewOrderValid();
                    Count = NowPlaying.Count;
                }
                // Example: with NowPlaying [A], index 0 and an unchanged view, 0+1 >= 1 holds.
                // GetNextItem(A) returns B, the index becomes 1, and the lists become [A, B].
                if ((resetList || (NowPlayingIndex + 1 >= Count))) {
                    /* Need next album or next artist item */
                    if (isRandom) {
                        playing = GetRandomTrack(resetList);
                        if (playing == null) {
                            NowPlaying.Clear();
                            RandomPlaying.Clear();
                            NowPlayingIndex = 0;
                            return false;
                        }
                    }
                    else
                        playing = coverListView.GetNextItem(NowPlaying[NowPlayingIndex]);
                    // A stale view drops the collected history and takes fresh snapshots, so the
                    // fetched item becomes the only entry at index 0.
                    if (resetList) {
                        NowPlaying.Clear();
                        RandomPlaying.Clear();
                        NowPlayingIndex = 0;
                        /* save order and content time of current list view, so that when list view changes there is no need to reset */
                        ListViewOrderTime = coverListView.CurrentViewTime;
                        ListViewPopulatedTime = coverListView.CurrentViewContentTime;
                    }
                    else if (playing != null)
                        NowPlayingIndex++;
                    if (playing != null) {
                        RandomPlaying.Add(playing);
                        NowPlaying.Add(playing);
                        return true;
                    }
                    else
                        return false;
                }
                // Steps within tracks already collected, for example after moving back with
                // Previous, without asking the view.
                NowPlayingIndex++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirrors NextTrackExist without the wrap step. Outside a playlist it always reports true.
        /// Inside a playlist without repeat, it is true unless the index is at the start.
        /// </summary>
        private bool PrevTrackExist() {
            if (useInternalPlaylist) {
                if (isRepeat)
                    return true;
                if (isRandom) {
                    if (RandomPlaying.Count > 0 && NowPlayingIndex != RandomPlayingStart)
                        return true;
                }
                else {
                    if (NowPlaying.Count > 0 && NowPlayingIndex != NowPlayingStart)
                        return true;
                }
            }
            else {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inside a playlist, it steps back and wraps to the last item, always returning true, so
        /// Previous keeps cycling. Outside a playlist, at index 0 or on a stale view, it fetches
        /// the previous or a random item and inserts it at the front. Example: [B, C] at index 0
        /// becomes [A, B, C], and index 0 now refers to A.
        /// </summary>
        private bool AssignPrevTrack() {
            if (useInternalPlaylist) {
                if (isRandom) {
                    NowPlayingIndex--;
                    if (NowPlayingIndex < 0)
                        NowPlayingIndex = RandomPlaying.Count - 1;
                    return true;
                }
                else {
                    NowPlayingIndex--;
                    if (NowPlayingIndex < 0)
                        NowPlayingIndex = NowPlaying.Count - 1;
                    return true;
                }
            }
            else {
                bool resetList;
                if (isRandom)
                    resetList = !IsListViewValid();
                else
                    resetList = !IsListViewOrderValid();
                // Only the first collected track needs a fetch; anywhere else, the earlier track
                // is already in the list.
                if ((resetList || NowPlayingIndex == 0)) {
                    MediaData playing;
                    /* Need next album or next artist item */
                    if (isRandom) {
                        playing = GetRandomTrack(resetList);
                        if (playing == null) {
                            NowPlaying.Clear();
                            RandomPlaying.Clear();
                            NowPlayingIndex = 0;
                            return false;
                        }
                    }
                    else
                        playing = coverListView.GetPreviousItem(NowPlaying[NowPlayingIndex]);
                    if (resetList) {
                        NowPlaying.Clear();
                        RandomPlaying.Clear();
                        NowPlayingIndex = 0;
                        /* save order and content time of current list view, so that when list view changes there is no need to reset */
                        ListViewOrderTime = coverListView.CurrentViewTime;
                        ListViewPopulatedTime = coverListView.CurrentViewContentTime;
                    }
                    if (playing != null) {
                        NowPlaying.Insert(0, playing);
                        RandomPlaying.Insert(0, playing);
                        return true;
                    }
                    else
                        return false;
                }
                else {
                    // An earlier track is already collected, so stepping the index back is enough.
                    NowPlayingIndex--;
                    return true;
                }
            }
        }

        /// <summary>
        /// Fisher–Yates shuffle. From the last index down to 1, each position swaps with a random
        /// index from 0 to i inclusive. Example: [A, B, C] with r=0 at i=2 gives [C, B, A], then
        /// r=1 at i=1 leaves it unchanged.
        /// </summary>
        private void PopulateRandomPlaying() {
            RandomPlaying.Clear();  // starting, so clear existing random play list
            RandomPlaying.AddRange(NowPlaying);
            for (int i = RandomPlaying.Count - 1; i > 0; i--) {
                int r = randomGen.Next(i + 1);
                MediaData temp = RandomPlaying[r];
                RandomPlaying[r] = RandomPlaying[i];
                RandomPlaying[i] = temp;
            }
        }

        /// <summary>
        /// Does nothing when stopped. Otherwise the list selected by the mode must contain
        /// NowPlayingIndex.
        /// </summary>
        private void ScrollCurrentIntoView() {
            if (isPlaying || isPaused) {
                if (isRandom)
                    coverListView.ScrollItemIntoView(RandomPlaying[NowPlayingIndex]);
                else
                    coverListView.ScrollItemIntoView(NowPlaying[NowPlayingIndex]);
            }                
        }
        #endregion events
  

        #region cursors
        private void setCursorToHand_MouseEnter(object sender, MouseEventArgs e) {
            // Sets the arrow cursor.
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void setCursorToNormal_MouseLeave(object sender, MouseEventArgs e) {
            // Also sets the arrow cursor, so entering and then leaving leaves the cursor
            // unchanged.
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        #endregion cursors

        #region buttons

        #region previous button
        private void prevButton_MouseEnter(object sender, MouseEventArgs e) {
        }

        private void prevButton_MouseLeave(object sender, MouseEventArgs e) {
        }

        private void prevButton_Click(object sender, RoutedEventArgs e) {
            // Scrolls after the track change. If Previous found no track, Stop has cleared
            // isPlaying and the scroll does nothing.
            Previous();
            ScrollCurrentIntoView();
        }
        #endregion previous button

        #region back button
        private void backButton_MouseEnter(object sender, MouseEventArgs e) {
        }

        private void backButton_MouseLeave(object sender, MouseEventArgs e) {
        }

        private void backButton_Click(object sender, RoutedEventArgs e) {
            // Seeks back within the current track rather than changing track.
            Back();
        }
        #endregion back button

        #region play button
        private void playButton_MouseEnter(object sender, MouseEventArgs e) {
            // Swaps to the rollover image only when the button shows an active image. The
            // comparison is by reference, so the inactive image is left as it is.
            if (playButtonImage.Source == PlayAct) {
                setCursorToHand_MouseEnter(sender, e);
                playButtonImage.Source = PlayHover;
            }
            else if (playButtonImage.Source == PauseAct) {
                setCursorToHand_MouseEnter(sender, e);
                playButtonImage.Source = PauseHover;
            }
        }

        private void playButton_MouseLeave(object sender, MouseEventArgs e) {
            // Restores the active image only if a rollover image is showing.
            if (playButtonImage.Source == PlayHover) 
                playButtonImage.Source = PlayAct;
            else if (playButtonImage.Source == PauseHover)
                playButtonImage.Source = PauseAct;
            setCursorToNormal_MouseLeave(sender, e);
        }

        private void playButton_Click(object sender, RoutedEventArgs e) {
            // Always starts the track at the current index. Clicking does not toggle pause.
            Play();
        }
        #endregion play button

        #region stop button
        private void stopButton_MouseEnter(object sender, MouseEventArgs e) {
        }

        private void stopButton_MouseLeave(object sender, MouseEventArgs e) {
        }

        private void stopButton_Click(object sender, RoutedEventArgs e) {
            // Resets the view's playing mark and halts the timer and element.
            Stop();
        }
        #endregion stop button

        #region next button
        private void nextButton_MouseEnter(object sender, MouseEventArgs e) {
        }

        private void nextButton_MouseLeave(object sender, MouseEventArgs e) {
        }

        private void nextButton_Click(object sender, RoutedEventArgs e) {
            // Seeks forward within the current track. Changing track is done by the forward button
            // through Forward.
            Next();
        }
        #endregion next button

        #region forward button
        private void forwardButton_MouseEnter(object sender, MouseEventArgs e) {
        }

        private void forwardButton_MouseLeave(object sender, MouseEventArgs e) {
        }

        private void forwardButton_Click(object sender, RoutedEventArgs e) {
            // Scrolls after the change, so a newly collected or wrapped-to track is brought into
            // view.
            Forward();
            ScrollCurrentIntoView();
        }
        #endregion forward button

        #region repeat button
        private void repeatButton_MouseEnter(object sender, MouseEventArgs e) {
        }

        private void repeatButton_MouseLeave(object sender, MouseEventArgs e) {
            setCursorToNormal_MouseLeave(sender, e);
        }

        private void repeatButton_Click(object sender, RoutedEventArgs e) {
            isRepeat = !isRepeat;
        }
        #endregion repeat button

        #region random button
        private void randomButton_MouseEnter(object sender, MouseEventArgs e) {
        }

        private void randomButton_MouseLeave(object sender, MouseEventArgs e) {
            setCursorToNormal_MouseLeave(sender, e);
        }

        private void randomButton_Click(object sender, RoutedEventArgs e) {
            // Turning the mode on shuffles NowPlaying and makes the current track both the index
            // and the start in the shuffled list. Example: [A, B, C] at index 1 shuffled to [B, A,
            // C] gives index 0 and start 0. Outside a playlist, NowPlaying is emptied so it
            // collects only tracks picked from here on.
            isRandom = !isRandom;
            if (isRandom) { // turn RANDOM ON
                PopulateRandomPlaying();
                if (NowPlaying.Count > 0) // nothing is selected yet, so there is no track to map
                    RandomPlayingStart = NowPlayingIndex = RandomPlaying.IndexOf(NowPlaying[NowPlayingIndex]);
                if (!useInternalPlaylist) { // if using external list then need to reset it so that it starts at the beginning of current selected media
                    NowPlaying.Clear();
                    NowPlayingStart = 0;
                }
            }
            else { // turn RANDOM OFF
                // Turning the mode off maps the index back through IndexOf, which finds the first
                // equal entry. Outside a playlist, the current track becomes the only ordered
                // entry. In both cases the start is reset to 0. With no track collected, the index
                // goes to 0.
                if (RandomPlaying.Count == 0)
                    NowPlayingIndex = 0;
                else if (useInternalPlaylist) // set the non-random playing index to the position of the random
                    NowPlayingIndex = NowPlaying.IndexOf(RandomPlaying[NowPlayingIndex]);
                else {
                    NowPlaying.Clear();
                    NowPlaying.Add(RandomPlaying[NowPlayingIndex]);
                    NowPlayingIndex = 0;
                }
                NowPlayingStart = 0;
                RandomPlaying.Clear();
            }
        }
        #endregion random button

       #endregion buttons

        #region media slider
        private void sliderPosition_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {           
            // Only the user's drag seeks; the tick moves the slider while it is not dragged.
            if (SliderPositionIsDragging)
                mediaelement.Position = TimeSpan.FromSeconds(e.NewValue);
        }
        private void sliderPosition_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e) {
            // Cleared when the user releases the slider thumb.
            SliderPositionIsDragging = false;     
        }
        private void sliderPosition_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e) {
            // Set when the user begins dragging the slider thumb.
            SliderPositionIsDragging = true;
        }
        #endregion media slider

        private void labelSelected_MouseEnter(object sender, MouseEventArgs e) {
            setCursorToHand_MouseEnter(sender, e);
        }

        private void labelSelected_MouseLeave(object sender, MouseEventArgs e) {
            setCursorToNormal_MouseLeave(sender, e);
        }

        private void labelSelected_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // Clicking the title label scrolls the current track into view, but only while playing
            // or paused.
            ScrollCurrentIntoView();
        }
    } /* End of class */
} /* End or namespace */
#pragma warning restore 1591
