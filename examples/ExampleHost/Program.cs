/*
 * - An example host for the MusicPlayer control: a window with a ListView of the audio files named
 *   on the command line, and the IMediaListView through which the player plays them
 */

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MediaPlayerControl;
using MediaSources;

namespace ExampleHost {

    /* the host's part: a playlist view over the window's ListView */
    class PlaylistView : IMediaListView {
        public event EventHandler<MediaEventArgs> ItemSelected;
        public event EventHandler<MediaEventArgs> ItemLaunched;
        public event EventHandler<MediaEventArgs> ItemPauseLaunched;

        private Window window;

        public PlaylistView(Window window, ListView listView) {
            this.window = window;
            ListViewObject = listView;
            // The list is filled once, before the view is made.
            CurrentViewTime = CurrentViewContentTime = DateTime.Now;
            listView.SelectionChanged += (sender, e) => Raise(ItemSelected);
            listView.MouseDoubleClick += (sender, e) => Raise(ItemLaunched);
            listView.PreviewKeyDown += (sender, e) => { if (e.Key == Key.Space) Raise(ItemPauseLaunched); };
        }

        private void Raise(EventHandler<MediaEventArgs> handler) {
            if (handler != null)
                handler(this, new MediaEventArgs());
        }

        public bool CurrentViewIsPlaylist { get { return true; } }
        public ListView ListViewObject { get; private set; }
        public DateTime CurrentViewTime { get; private set; }
        public DateTime CurrentViewContentTime { get; private set; }

        public void SetItemPlayingState(MediaData media, PlayingStateType state) {
            window.Title = state + ": " + media.Title;
        }

        public MediaData GetItem(int index) {
            if (index < 0 || index >= ListViewObject.Items.Count)
                return null;
            return (MediaData)ListViewObject.Items[index];
        }

        public MediaData GetNextItem(MediaData media) {
            return GetItem(ListViewObject.Items.IndexOf(media) + 1);
        }

        public MediaData GetPreviousItem(MediaData media) {
            return GetItem(ListViewObject.Items.IndexOf(media) - 1);
        }

        public void ScrollItemIntoView(MediaData media) {
            ListViewObject.ScrollIntoView(media);
        }
    }

    static class Program {
        /* ExampleHost.exe a.mp3 b.mp3 ... */
        [STAThread]
        static void Main(string[] args) {
            // The Application comes first: the control loads its images through pack URIs.
            Application app = new Application();
            Window window = new Window() { Title = "ExampleHost", Width = 480, Height = 360 };
            ListView listView = new ListView() { DisplayMemberPath = "Title" };
            foreach (string file in args)
                listView.Items.Add(new MediaData() { Title = Path.GetFileNameWithoutExtension(file), File = Path.GetFullPath(file) });

            MusicPlayer player = new MusicPlayer();
            player.CoverListView = new PlaylistView(window, listView);

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(player, Dock.Top);
            panel.Children.Add(player);
            panel.Children.Add(listView);
            window.Content = panel;
            app.Run(window);
        }
    }
}
