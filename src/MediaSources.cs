/*
 * - The media source types that the MusicPlayer control shares with its host: the track, the
 *   event arguments and the list view that the host hands in through CoverListView
 */

using System;
using System.Windows.Controls;

namespace MediaSources {

    /* tells the host of the control whether the player is busy loading a track */
    public class SourceWorkingEventArgs : EventArgs {
        public bool IsBusy { get; set; }
    }

    /* the arguments of the list view's selected, launched and pause launched events */
    public class MediaEventArgs : EventArgs {
    }

    /* one track: File is the absolute path or URI that the player plays */
    public class MediaData {
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Title { get; set; }
        public string File { get; set; }
    }

    /* the state that the player marks an item of the list view with */
    public enum PlayingStateType {
        Selected,
        Playing
    }

    /// <summary>
    /// The view that the host implements to show and select tracks. Its ListViewObject holds
    /// MediaData items; GetItem, GetNextItem and GetPreviousItem return null when there is none.
    /// </summary>
    public interface IMediaListView {
        event EventHandler<MediaEventArgs> ItemSelected;
        event EventHandler<MediaEventArgs> ItemLaunched;
        event EventHandler<MediaEventArgs> ItemPauseLaunched;

        bool CurrentViewIsPlaylist { get; }
        ListView ListViewObject { get; }
        /* changes when the view is reordered */
        DateTime CurrentViewTime { get; }
        /* changes when the view is filled anew */
        DateTime CurrentViewContentTime { get; }

        void SetItemPlayingState(MediaData media, PlayingStateType state);
        MediaData GetItem(int index);
        MediaData GetNextItem(MediaData media);
        MediaData GetPreviousItem(MediaData media);
        void ScrollItemIntoView(MediaData media);
    }
}
