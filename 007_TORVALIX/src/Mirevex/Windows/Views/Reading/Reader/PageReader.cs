using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using TORVALIX.Mirevex.Windows.Views.Messaging;
using TORVALIX.Data.Documents.Rendering;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Data.Documents.Structure;
using TORVALIX.Diagnostics;
using TORVALIX.Messaging;
using TORVALIX.Speech;
using Microsoft.Practices.ServiceLocation;
using System.Speech.Synthesis;
using System.Linq;
using System.Text;
using SpeakProgressEventArgs = System.Speech.Synthesis.SpeakProgressEventArgs;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Reader
{
    /// <summary>
    /// Controller used to read our book allowing for multiple states in reading.
    /// </summary>
    public class PageReader : IDisposable,
        IEventSink<AudioWordSelectMessage>,
        IEventSink<BookActionMessage>,
        IEventSink<DocumentStructureReadyMessage>,
        IEventSink<PartPaginatedMessage>,
        IEventSink<StopReadingMessage>,
        IEventSink<ApplicationClosing>
    {
        private readonly IEventAggregator _eventAggregator;
        private AudioStreamPlayer audioStreamPlayer;
        private SpeechSynthesizer speechSynthesizer;
        private AudioPageSync audioPageSync;
        private ReadAlongState readAlongState;
        private Rect rectangleNotified;
        private TextPosition _currentPosition;
        private int _currentAudioFileIndex;
        private PartInfo _partInfo;
        private IDocumentStructure _documentStructure;
        private IAudioExtensions _audioExtensions;
        private bool isRenderingBound;
        /// <summary>
        /// Static because CompositionTarget.Rendering is a static event. The lock and
        /// isRenderingBound keep the handler attached at most once.
        /// </summary>
        private static readonly object _rendererLock = new object();

        public event EventHandler<ReadAlongStateChangedEventArgs> StateChanged;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public PageReader()
        {
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            _eventAggregator.Subscribe<AudioWordSelectMessage>(this);
            _eventAggregator.Subscribe<BookActionMessage>(this);
            _eventAggregator.Subscribe<DocumentStructureReadyMessage>(this);
            _eventAggregator.Subscribe<PartPaginatedMessage>(this);
            _eventAggregator.Subscribe<StopReadingMessage>(this);
            _eventAggregator.Subscribe<ApplicationClosing>(this);
        }
        
        /// <summary>
        /// This flag represents whether audio or tts is supported for the current part.
        /// </summary>
        public bool CanReadAloud
        {
            get { return (SupportsTextToSpeech || SupportsAudio); }
        }

        /// <summary>
        /// This flag represents whether tts is supported for the current part.
        /// </summary>
        private bool SupportsTextToSpeech
        {
            get { return _documentStructure != null; }
        }

        /// <summary>
        /// This flag represents whether audio is supported for the current part.
        /// </summary>
        public bool SupportsAudio
        {
            get { return _audioExtensions != null && _audioExtensions.HasAudio; }
        }

        /// <summary>
        /// Gets a value indicating the current state of asset reading.
        /// </summary>
        /// <value>The current asset reading state used by the container template.</value>
        public ReadAlongState State
        {
            get { return readAlongState; }

            set
            {
                if (value != readAlongState)
                {
                    // The old state is captured before assignment, and StateChanged fires only on
                    // a real change.
                    var eventArgs = new ReadAlongStateChangedEventArgs(readAlongState, value);
                    readAlongState = value;

                    if (this.StateChanged != null)
                        this.StateChanged(this, eventArgs);
                }
            }
        }

        /// <summary>
        /// This method reads the current part from the specified position based on whether or not we
        /// support audio.  If no audio is found, we'll then initiate speech synthesized reading.
        /// **Note about PartPlay length being ms instead of time: since we use subclip for playing
        ///   files, the time we are supplied is measured from the beginning of the subclip so we
        ///   only need to know how long to play not the absolute time position in the subclip.**
        /// </summary>
        /// <param name="position"></param>
        public TextPosition ReadFromPosition(TextPosition position)
        {
            // Audio now takes precedence - if audio is supported but the current part doesn't have it, we'll move on to the next part that does.
            if (SupportsAudio)
            {
                // When the requested part has no timings, reading jumps to the first word of the
                // nearest later part that has them.
                if (!_audioExtensions.AudioSync.ContainsKey(position.PartIndex))
                {
                    var pageIndices = _audioExtensions.AudioSync.Keys.Where(p => p >= position.PartIndex);
                    // No part at or after this one has timings, so reading ends and an invalid
                    // position is returned.
                    if (pageIndices.Count() == 0)
                    {
                        StopReading();
                        return TextPosition.Invalid;
                    }
                    
                    var pageIndex = _audioExtensions.AudioSync.Keys.Where(p => p >= position.PartIndex).Min();
                    // pageIndex is never below position.PartIndex, so this branch fails only for a
                    // negative start part.
                    if (pageIndex >= 0)
                    {
                        var pageSync = _audioExtensions.AudioSync[pageIndex];
                        var start = pageSync.GetFirstWordOnPageSync(pageIndex);
                        position = new TextPosition(pageIndex, start.BlockId, start.GetWordIndex(), 0);
                    }
                    else
                    {
                        return TextPosition.Invalid;
                    }
                }
            }
            else if (SupportsTextToSpeech)
            {
                var partIndex = position.PartIndex;
                var info = _documentStructure.GetPartInfo(partIndex);
                if(info == null)
                    return position;

                // Try to find a read-able block (i.e., one that has words in it).
                var firstReadableBlock = info.Blocks.FirstOrDefault(b => b.Words.Count > 0);

                // If there were no read-able blocks, try to find one somewhere after this part within the book.
                while (firstReadableBlock == null && partIndex < _documentStructure.PartCount - 1)
                {
                    info = _documentStructure.GetPartInfo(++partIndex);

                    if (info == null)
                    {
                        return position;
                    }
                    // Try to find a read-able block in this section.
                    firstReadableBlock = info.Blocks.FirstOrDefault(b => b.Words.Count > 0);
                }

                // If we couldn't find a readable block, clear out position so we don't do anything.
                if (firstReadableBlock == null)
                {
                    position = TextPosition.Invalid;
                }
                // Otherwise update our starting position.
                else if (partIndex != position.PartIndex)
                {
                    // Reading starts at word 0 of the first readable block in the later part.
                    position = new TextPosition(partIndex, firstReadableBlock.BlockIndex, 0, 0);
                }
            }
            else
            {
                position = TextPosition.Invalid;
            }

            // Attempt to read from the specified position.
            if (position.IsValid)
            {
                ReadFromPositionInternal(position);
            }

            return position;
        }

        /// <summary>
        /// Stop reading.
        /// </summary>
        public void StopReading()
        {
            if (audioStreamPlayer != null)
            {
                audioStreamPlayer.Stop();

                // This will unassign the rendering event from the CompositionTarget.
                lock (_rendererLock)
                {
                    if (isRenderingBound)
                    {
                        // Detaching stops the per-frame highlight updates while no audio is
                        // playing.
                        CompositionTarget.Rendering -= CompositionTarget_Rendering;
                        isRenderingBound = false;
                    }
                } 
            }
            else if (speechSynthesizer != null)
            {
                // This will cause the SpeechSynthesizer_SpeakCompleted method to fire.
                speechSynthesizer.SpeakAsyncCancelAll();
            }

            ClearVisualHighlighting();
            State = ReadAlongState.Ready;
        }

        /// <summary>
        /// Pause the current reading
        /// </summary>
        public void Pause()
        {
            if (audioStreamPlayer != null)
            {
                audioStreamPlayer.Pause();
                lock (_rendererLock)
                {
                    if (isRenderingBound)
                    {
                        CompositionTarget.Rendering -= CompositionTarget_Rendering;
                        isRenderingBound = false;
                    }
                } 
            }
            else if (speechSynthesizer != null)
            {
                speechSynthesizer.Pause();
            }

            State = ReadAlongState.Paused;
            ClearVisualHighlighting();
        }

        /// <summary>
        /// Resume the current reading.
        /// </summary>
        public void Resume()
        {
            if (audioStreamPlayer != null)
            {
                lock (_rendererLock)
                {
                    if (!isRenderingBound)
                    {
                        // The handler is rebound before Play so highlighting resumes with the
                        // audio.
                        CompositionTarget.Rendering += CompositionTarget_Rendering;
                        isRenderingBound = true;
                    }
                } 
                audioStreamPlayer.Play();
            }
            else if (speechSynthesizer != null)
            {
                speechSynthesizer.Resume();
            }
            State = ReadAlongState.Reading;
        }

        /// <summary>
        /// Releases the audio and speech resources.
        /// </summary>
        public void Dispose()
        {
            if (audioStreamPlayer != null)
            {
                audioStreamPlayer.Cleanup();
            }
            // Unsubscribes, stops reading and releases the player or synthesizer.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region IEventSink Implementation

        /// <summary>
        /// Handles pub/sub messages from the EventAggregator
        /// </summary>
        /// <param name="publishedEvent">The incoming event message</param>
        public void HandleEvent(AudioWordSelectMessage publishedEvent)
        {
            // Stop any existing reading.
            StopReading();

            // If this was an auto play message, initiate reading.
            if (publishedEvent.IsAutoPlay)
            {
                ReadFromPosition(publishedEvent.Position);
            }
        }
        
        /// <summary>
        /// Handles pub/sub messages from the EventAggregator
        /// </summary>
        /// <param name="publishedEvent">The incoming event message</param>
        public void HandleEvent(BookActionMessage publishedEvent)
        {
            // If the Close action was invoked, stop any active reading.
            if (publishedEvent.Action == BookActions.Close)
            {
                StopReading();
            }
        }

        /// <summary>
        /// Cleans up our AudioStreamPlayer, if it exists.
        /// </summary>
        /// <param name="applicationClosingMsg"></param>
        public void HandleEvent(ApplicationClosing applicationClosingMsg)
        {
            if (audioStreamPlayer != null)
            {
                audioStreamPlayer.Cleanup();
            }
        }

        /// <summary>
        /// IEventSink<DocumentStructureReadyMessage> implementation.
        /// </summary>
        public void HandleEvent(DocumentStructureReadyMessage documentStructureReadyMessage)
        {
            _documentStructure = documentStructureReadyMessage.DocumentStructure;
            _audioExtensions = _documentStructure.AudioExtensions;
            InitializeAudioOrSpeechSynthesis();
        }

        /// <summary>
        /// IEventSink<PartPaginatedMessage> implementation.
        /// </summary>
        public void HandleEvent(PartPaginatedMessage partPaginatedMessage)
        {
            // _partInfo is set only by the speech path, so this stops speech when the part being
            // spoken is repaginated; audio reading leaves it null and goes on.
            if (State == ReadAlongState.Reading && _partInfo != null && partPaginatedMessage.PartIndex == _partInfo.PartIndex)
                StopReading();
        }

        /// <summary>
        /// IEventSink<StopReadingMessage> implementation.
        /// </summary>
        /// <param name="stopReadingMessage"></param>
        public void HandleEvent(StopReadingMessage stopReadingMessage)
        {
            StopReading();
        }

        #endregion

        #region Support Methods
        
        /// <summary>
        /// This function initializes audio playing or speech synthesis for this document.
        /// If we support audio reading, we'll play back any audio, otherwise we'll fall back to
        /// using speech synthesis.
        /// </summary>
        private void InitializeAudioOrSpeechSynthesis()
        {
            // Both readers are dropped before the UI-thread work, so a new document never reuses
            // the previous document's player or synthesizer.
            audioStreamPlayer = null;
            speechSynthesizer = null;
            Execute.OnUIThread(() =>
            {
                State = ReadAlongState.NotReady;
                if (SupportsAudio)
                {
                    if(_audioExtensions != null)
                    {
                        // We need to know the last page and word for the end of book check.
                        var lastReadable = _audioExtensions.AudioSync.Where(d => d.Value.WordSync.Count > 0);
                        // The last part with word timings, and the end time of its last word,
                        // bound the search in GetNextReadablePosition.
                        lastPageIndexWithWordTimings = lastReadable.OrderByDescending(kvp => kvp.Key).First().Key;
                        lastWordEndTime = _audioExtensions.AudioSync[lastPageIndexWithWordTimings].WordSync.Last().EndTime;
                    }
                    audioStreamPlayer = new AudioStreamPlayer();
                    State = ReadAlongState.Ready;
                }
                else if (SupportsTextToSpeech)
                {
                    speechSynthesizer = new SpeechSynthesizer();
                    // The speech settings' master rate; their volume and mute act on the device.
                    speechSynthesizer.Rate = ReadingState.Instance.GetRate(0);
                    // SelectVoice throws when the named voice is not installed. The error is
                    // logged and the default voice is kept.
                    try
                    {
                        // Try to find the user's selected voice.
                        var speechSettings = ReadingState.Instance;
                        // When no voice is saved, the default voice name is stored so the setting
                        // is filled in from then on.
                        if (String.IsNullOrEmpty(speechSettings.CurrentSpeechVoice))
                        {
                            speechSettings.CurrentSpeechVoice = speechSynthesizer.Voice.Name;
                        }
                        speechSynthesizer.SelectVoice(speechSettings.CurrentSpeechVoice);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteToLog(ex);
                    }
                    // The handlers are attached even when voice selection failed, so speech still
                    // works with the default voice.
                    speechSynthesizer.SpeakProgress += SpeechSynthesizer_SpeakProgress;
                    speechSynthesizer.SpeakCompleted += SpeechSynthesizer_SpeakCompleted;
                    State = ReadAlongState.Ready;
                }
            });
        }

        #region IDisposable Members

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _eventAggregator.Unsubscribe<AudioWordSelectMessage>(this);
                _eventAggregator.Unsubscribe<BookActionMessage>(this);
                _eventAggregator.Unsubscribe<DocumentStructureReadyMessage>(this);
                _eventAggregator.Unsubscribe<PartPaginatedMessage>(this);
                _eventAggregator.Unsubscribe<StopReadingMessage>(this);
                _eventAggregator.Unsubscribe<ApplicationClosing>(this);

                // StopReading runs before the player is released so the rendering handler is
                // detached first.
                StopReading();
                if (audioStreamPlayer != null)
                {
                    audioStreamPlayer.Stop();
                    audioStreamPlayer.Cleanup();
                    audioStreamPlayer = null;
                }
                else if (speechSynthesizer != null)
                {
                    // The handlers are removed before cancelling so the cancel raises no further
                    // callbacks here.
                    speechSynthesizer.SpeakProgress -= SpeechSynthesizer_SpeakProgress;
                    speechSynthesizer.SpeakCompleted -= SpeechSynthesizer_SpeakCompleted;

                    speechSynthesizer.SpeakAsyncCancelAll();
                    speechSynthesizer.Dispose();
                    speechSynthesizer = null;
                }
                State = ReadAlongState.NotReady;
            }
        }

        #endregion

        /// <summary>
        /// This method reads from the specified position either by using audio content if the part supports it,
        /// or by falling back on speech synthesis.
        /// **Note about PartPlay length being ms instead of time: since we use subclip for playing
        ///   files, the time we are supplied is measured from the beginning of the subclip so we
        ///   only need to know how long to play not the absolute time position in the subclip.**
        /// </summary>
        /// <param name="position">Specified position from which to start reading.</param>
        private bool ReadFromPositionInternal(TextPosition position)
        {
            bool bReadingStarted = false;
            // Clears any annotation highlight before the read-along highlight takes over.
            _eventAggregator.Publish(new InvalidateHighlightMessage((AnnotationInfo)null));

            // Audio now takes precedence - if audio is support but the current part doesn't have it, we'll stop reading and return false.
            if (SupportsAudio && audioStreamPlayer != null)
            {
                if (!_audioExtensions.AudioSync.ContainsKey(position.PartIndex)) return false;
                
                audioPageSync = _audioExtensions.AudioSync[position.PartIndex];
                // Word timings are keyed as "part,block,word", for example "3,12,4".
                // GetNextReadablePosition splits the same format on commas.
                var wordSync = audioPageSync.GetWordSyncByID(position.PartIndex + "," + position.BlockIndex + "," + position.WordIndex);
                // When the requested word has no timing, playback starts at the first timed word
                // of the page.
                if (wordSync == null)
                {
                    wordSync = audioPageSync.GetFirstWordOnPageSync(position.PartIndex);
                    if (wordSync == null)
                        return false;

                    _currentPosition.BlockIndex = wordSync.BlockId;
                    _currentPosition.WordIndex = wordSync.GetWordIndex();
                }

                // The rendering handler drives both the word highlight and the page turns during
                // audio playback.
                lock (_rendererLock)
                {
                    if (!isRenderingBound)
                    {
                        CompositionTarget.Rendering += CompositionTarget_Rendering;
                        isRenderingBound = true;
                    }
                } 

                // The last time we spoke may have used a different subclip.
                // This method checks to see whether we have an open subclip stream
                // and whether we need to close the stream and create a new one
                // based on the different audio stream.
                var startTime = wordSync.BegTime;
                // Each word timing names the audio file it belongs to. When that file differs from
                // the one currently open, the stream is closed so the block below opens the right
                // one.
                if (audioStreamPlayer.HasOpenStream && wordSync.AudioFileIndex != _currentAudioFileIndex)
                {
                    audioStreamPlayer.Cleanup();
                }

                if (!audioStreamPlayer.HasOpenStream)
                {

                    // Pull the audio stream.
                    var indx = audioPageSync.AudioStreamFileIndices.IndexOf(wordSync.AudioFileIndex);
                    // AudioStreamFileIndices and AudioStreamNames are parallel lists, so the index
                    // of the file number gives the stream name.
                    var streamName = audioPageSync.AudioStreamNames[indx];
                    // The stream is wrapped with Stream.Synchronized so that access from different
                    // threads is serialized.
                    var audioStream = Stream.Synchronized(_audioExtensions.GetAudioStream(streamName));

                    // If we can support reading the asset audio, do so.
                    audioStreamPlayer.Open(audioStream);
                    // The position is set before Play so playback starts at the word and not at
                    // the start of the stream.
                    audioStreamPlayer.TimePosition = startTime;
                    audioStreamPlayer.Play();
                }
                else
                {
                    // We have an open stream.
                    // Current tts rendering times are based off the page they're on.  
                    // What we now need to do is maintain a continuous stream of playback across pages.  
                    // Normal page turns will result in an audio position value greater than the time supplied by TTS.
                    // In that case, we want to skip ahead in the audio stream to that timing.
                    // Otherwise, we want to forge ahead with the audio - **except** in the case of a page turn at the end of the audio stream
                    // in the middle of an audio utf.  In this case, we want playback to stop until the end of that audio utf.
                    if (!bPageTurning)
                    {
                        // A normal start seeks to the word's begin time. After a page turn the
                        // seek is skipped and the flag is cleared, so the audio already playing
                        // into the new page is not cut or repeated.
                        audioStreamPlayer.TimePosition = startTime;
                    }
                    else
                        bPageTurning = false;

                    audioStreamPlayer.Play();
                }
                _currentPosition = position;
                // The file index is remembered so the next call can tell whether a different
                // stream must be opened.
                _currentAudioFileIndex = wordSync.AudioFileIndex;
                bReadingStarted = true;
            }
            else if (speechSynthesizer != null)
            {
                _partInfo = _documentStructure.GetPartInfo(position.PartIndex);

                // Speech covers from the given word to the end of its block. For a block of 10
                // words starting at word 3, the end index 10 yields words 3 to 9.
                var wordCount = _partInfo.Blocks[position.BlockIndex].Words.Count;
                var end = new TextPosition(position.PartIndex, position.BlockIndex, wordCount, 0);
                var textRange = new TextRange(position, end);

                bReadingStarted = SpeakTextFromTextRange(textRange);
            }

            if (bReadingStarted)
            {
                State = ReadAlongState.Reading;
            }
            return bReadingStarted;
        }

        /// <summary>
        /// This method asynchronously speaks the contents of the specified range.  It builds
        /// the text of the range and speaks the entire thing.
        /// </summary>
        /// <param name="textRange">Text range representing the range to speak.</param>
        private bool SpeakTextFromTextRange(TextRange textRange)
        {
            if (textRange.IsInvalid)
                return false;

            var stringBuilder = new StringBuilder();

            // The end block is included. In that block the end word index is exclusive.
            for (var bInx = textRange.Start.BlockIndex; bInx <= textRange.End.BlockIndex; bInx++)
            {
                // Get the current block.
                var currentBlock = _partInfo.Blocks[bInx];

                // Get our 'start' index.
                var start = (bInx == textRange.Start.BlockIndex) ? textRange.Start.WordIndex : 0;

                // Get the 'end' index - sometimes we'll only want a sentence or phrase - other times it'll be to the end of the block).
                var end = (bInx == textRange.End.BlockIndex) ? textRange.End.WordIndex : currentBlock.Words.Count - 1;

                // Iterate through the words, building a string to speak.
                for (var wordIndex = start; wordIndex < end; wordIndex++)
                {
                    var curWord = currentBlock.Words[wordIndex];
                    string sCurrWord = curWord.Word;

                    // Skip leading characters that are not letters or digits.
                    int nLenBefore = 0;
                    // Leading punctuation such as "(" or a quote is dropped, so "(hello" becomes
                    // "hello". A word made only of such characters is left unchanged by this loop.
                    while (nLenBefore < sCurrWord.Length && !char.IsLetterOrDigit(sCurrWord[nLenBefore]))
                    {
                        nLenBefore++;
                    }
                    if (nLenBefore < sCurrWord.Length)
                    {
                        sCurrWord = sCurrWord.Substring(nLenBefore);
                    }

                    // Strip a leading long dash.
                    if (sCurrWord.StartsWith("—"))
                        sCurrWord = sCurrWord.Substring(1);

                    sCurrWord = sCurrWord.Replace("[", "");
                    sCurrWord = sCurrWord.Replace("]", "");

                    // Remember where the word starts in the spoken text.
                    curWord.CharacterPosition = stringBuilder.Length;
                    stringBuilder.Append(sCurrWord);
                    stringBuilder.Append(@" ");
                }
                stringBuilder.Append(Environment.NewLine);
            }

            if (stringBuilder.Length > 0)
            {
                // Set the current position.
                _currentPosition = textRange.Start;

                string sText = stringBuilder.ToString();

                speechSynthesizer.SpeakAsync(sText);
                // A synthesizer left paused keeps a new prompt queued without playing it. Resume
                // starts it.
                if (speechSynthesizer.State != SynthesizerState.Speaking)
                    speechSynthesizer.Resume();
                return true;
            }

            return false;
        }

        /// <summary>
        /// This method clears any existing annotation selection/mouse over rectangles.
        /// </summary>
        private void ClearVisualHighlighting()
        {
            OnDrawReadAlongHighlightRectangle(TextPosition.Invalid, Rect.Empty, Rect.Empty, string.Empty);
        }

        private int lastPageIndexWithWordTimings;
        private int lastWordEndTime;
        /// <summary>
        /// Set by the rendering handler on a page turn, then read and cleared by
        /// ReadFromPositionInternal.
        /// </summary>
        private bool bPageTurning = false;  // see ReadFromPositionInternal, page playback

        /// <summary>
        /// Find the next position that has word timings (at least a single word).
        /// </summary>
        /// <param name="currentPos"></param>
        /// <returns></returns>
        private TextPosition GetNextReadablePosition(TextPosition currentPos)
        {
            const int ParentPosIndex = 0;
            const int ChildrenPosIndex = 1;
            // All indices stay -1 when no later timed word exists up to
            // lastPageIndexWithWordTimings.
            var result = new TextPosition(-1, -1, -1, 0);

            bool moveLimitNotReached = true;
            int newPageIndex = -1;
            int newBlockIndex = -1;
            int newWordIndex = -1;
            int pageIdx = currentPos.PartIndex;

            // Scans parts from the current one up to the last part with timings, skipping parts
            // without timings. It stops at the first entry, in WordSync order, that comes after
            // currentPos when compared by part, then block, then word.
            while (moveLimitNotReached && pageIdx <= lastPageIndexWithWordTimings)
            {
                if (!this._audioExtensions.AudioSync.ContainsKey(pageIdx))
                {
                    pageIdx++;
                    continue;
                }
                var currentProperPageSyncs = this._audioExtensions.AudioSync[pageIdx];
                foreach (var wordIDPieces in currentProperPageSyncs.WordSync.Select(aws => aws.WordID.Split(',')))
                {
                    // int.TryParse sets the out value to 0 when a piece does not parse, so a
                    // malformed ID compares as index 0.
                    int.TryParse(wordIDPieces[ParentPosIndex], out newPageIndex);
                    int.TryParse(wordIDPieces[ChildrenPosIndex], out newBlockIndex);
                    int.TryParse(wordIDPieces[2], out newWordIndex);
                    // First, go by numbers
                    if (newPageIndex > currentPos.PartIndex)
                    {
                        moveLimitNotReached = false;
                        break;
                    }
                    if (newPageIndex == currentPos.PartIndex && newBlockIndex > currentPos.BlockIndex)
                    {
                        moveLimitNotReached = false;
                        break;
                    }
                    if (newPageIndex == currentPos.PartIndex && newBlockIndex == currentPos.BlockIndex && newWordIndex > currentPos.WordIndex)
                    {
                        moveLimitNotReached = false;
                        break;
                    }
                }
                pageIdx++;
            }
            if (!moveLimitNotReached)
            {
                result.PartIndex = newPageIndex;
                result.BlockIndex = newBlockIndex;
                result.WordIndex = newWordIndex;
            }
            return result;
        }

        /// <summary>
        /// Update the rectangle for the current position in audio read along.
        /// This is done each time we render (similar to frame rate).
        /// This method also begins reading the next page, allowing us to do overlapping audio which
        /// produces better audio playback.
        /// </summary>
        /// <param name="sender">Event sender (unused)</param>
        /// <param name="args">Event arguments (unused)</param>
        private void CompositionTarget_Rendering(object sender, EventArgs args)
        {
            if (audioStreamPlayer == null)
            {
                return;
            }
            if (!audioStreamPlayer.HasOpenStream)
            {
                return;
            }

            // The player time is truncated to an integer so it can be compared with the integer
            // begin and end times of the word timings.
            var currentAudioTime = (int)audioStreamPlayer.TimePosition;

            var position = GetNextReadablePosition(_currentPosition);

            // The page is turned only when the audio has passed the end of the current page's
            // timings and the next timed word lies in a later part. bPageTurning then tells
            // ReadFromPositionInternal to leave the audio position where it is, so playback
            // continues without a seek.
            if (position.IsValid && currentAudioTime >= audioPageSync.EndTime && position.PartIndex > _currentPosition.PartIndex)
            {
                bPageTurning = true;  // see ReadFromPositionInternal, page playback
                _currentPosition = position;
                ReadFromPosition(_currentPosition);
                return;
            }
            if (position.IsValid && audioStreamPlayer.HasFinishedPlay())
            {
                _currentPosition = position;
                ReadFromPosition(_currentPosition);
                return;
            }
            if (!position.IsValid && currentAudioTime >= audioPageSync.EndTime)
            {
                StopReading();
                return;
            }

            var wordSync = audioPageSync.GetWordSyncByID(_currentPosition.PartIndex + "," + _currentPosition.BlockIndex + "," + _currentPosition.WordIndex);
            if (wordSync != null)
            {
                // Several words can end between two frames. The loop advances past every word
                // whose end time has already passed, so the highlight catches up within a single
                // frame.
                while (currentAudioTime >= wordSync.EndTime)
                {
                    // Past the last timed word the position stays on it until the page's end
                    // time stops reading above.
                    var nextPosition = GetNextReadablePosition(_currentPosition);
                    if (!nextPosition.IsValid)
                        break;
                    _currentPosition = nextPosition;

                    wordSync = audioPageSync.GetWordSyncByID(_currentPosition.PartIndex + "," + _currentPosition.BlockIndex + "," + _currentPosition.WordIndex);
                    if (wordSync == null)
                        break;
                }
            }
            else
                Console.WriteLine("\t\t>>>>> Error: no timing found for current position.");

            // Pull the audio pagesync, since it could have changed when we moved to the next timing.
            audioPageSync = _audioExtensions.AudioSync[_currentPosition.PartIndex];
            wordSync = audioPageSync.GetWordSyncByID(_currentPosition.PartIndex + "," + _currentPosition.BlockIndex + "," + _currentPosition.WordIndex);

            // Skips positions that have no timing in this page sync until one with a timing is
            // found.
            while (wordSync == null)
            {
                _currentPosition = GetNextReadablePosition(_currentPosition);
                wordSync = audioPageSync.GetWordSyncByID(_currentPosition.PartIndex + "," + _currentPosition.BlockIndex + "," + _currentPosition.WordIndex);
            }

            if (wordSync != null)
            {
                // The word rectangle stays empty until the audio reaches the word's begin time.
                // Until then only the block is highlighted.
                var wordRect = currentAudioTime > wordSync.BegTime ? wordSync.Rectangle : Rect.Empty;

                var blockSync = audioPageSync.BlockRectangles.FirstOrDefault(p => p.BlockID == wordSync.BlockId);
                // A message is published only when the word rectangle changes, not on every
                // rendered frame.
                if (blockSync != null && wordRect != rectangleNotified)
                {
                    OnDrawReadAlongHighlightRectangle(_currentPosition, blockSync.BlockRect, wordRect, wordSync.Word);
                    rectangleNotified = wordRect;
                }
            }
        }


        private void SpeechSynthesizer_SpeakProgress(object sender, SpeakProgressEventArgs args)
        {
            // Events that arrive after cancellation, or while paused or stopped, must not move the
            // position or redraw the highlight.
            if (args.Cancelled || State != ReadAlongState.Reading)
                return;

            // Current the last position in the document?
            if (_currentPosition.BlockIndex >= _partInfo.Blocks.Count)
                return;

            // Find the starting word in the spoken region
            var currentBlock = _partInfo.Blocks[_currentPosition.BlockIndex];
            var currentWord = currentBlock.Words[_currentPosition.WordIndex];

            // Walks forward, across block boundaries, to the first word whose offset reaches the
            // synthesizer's reported offset.
            while (currentWord.CharacterPosition < args.CharacterPosition)
            {
                _currentPosition.WordIndex += 1;
                if (_currentPosition.WordIndex == currentBlock.Words.Count)
                {
                    _currentPosition.BlockIndex += 1;
                    _currentPosition.WordIndex = 0;
                }

                // Last word in the document?
                if (_currentPosition.BlockIndex == _partInfo.Blocks.Count)
                    return;

                currentBlock = _partInfo.Blocks[_currentPosition.BlockIndex];
                currentWord = currentBlock.Words[_currentPosition.WordIndex];
            }

            // Nothing is highlighted when the reported offset falls inside a word instead of at
            // its start.
            if (currentWord.CharacterPosition != args.CharacterPosition)
                return;

            // Find the last spoken word.  Stop short of
            // args.CharacterCount if it would include a word from a
            // sentence that has not yet being spoken
            var wordRect = currentWord.WordRect;
            var spokenText = currentWord.Word.Trim();
            // One progress event can cover several words, since CharacterCount spans them.
            // Following words are merged into the highlight only while args.Text continues with a
            // space and that word's text.
            while (_currentPosition.WordIndex + 1 < currentBlock.Words.Count &&
                args.CharacterCount > spokenText.Length)
            {
                string nextWordText = ' ' +
                    currentBlock.Words[_currentPosition.WordIndex + 1].Word.Trim();
                if (args.Text.Length < spokenText.Length + nextWordText.Length ||
                    args.Text.Substring(spokenText.Length, nextWordText.Length) != nextWordText)
                {
                    break;
                }

                _currentPosition.WordIndex += 1;
                // Rect.Union grows the highlight so it covers every word in the merged group.
                wordRect.Union(currentBlock.Words[_currentPosition.WordIndex].WordRect);
                spokenText += currentBlock.Words[_currentPosition.WordIndex].Word;
            }

            OnDrawReadAlongHighlightRectangle(_currentPosition, currentBlock.BlockRect, wordRect, spokenText);
        }

        private void SpeechSynthesizer_SpeakCompleted(object sender, SpeakCompletedEventArgs args)
        {
            // SpeakAsyncCancelAll in StopReading raises this event with Cancelled set, so a stop
            // does not roll on to the next block.
            if (!args.Cancelled)
            {
                // Create a DocumentNavigator to navigate to the next word.
                var navigator = new DocumentNavigator(_documentStructure, _currentPosition);

                // Try to move the next word.
                if (navigator.MoveToNextWord())
                {
                    // Speech covers one block at a time. Continuing from the word after the last
                    // highlighted one chains the blocks and the parts.
                    ReadFromPosition(navigator.CurrentPosition);
                }
                else
                {
                    ClearVisualHighlighting();
                }
            }
        }

        /// <summary>
        /// This method publishes the quad for the block and/or word so that the highlighting can be drawn.
        /// </summary>
        /// <param name="textPosition">Position representing the current text position.  If this is invalid, the highlighting is cleared.</param>
        /// <param name="blockRectangle">Rect to highlight for the current block.  If this is empty, the highlighting is cleared</param>
        /// <param name="wordRectangle">Rect to highlight for the current word.  If this is empty, the highlighting is cleared</param>
        /// <param name="word">Current word being processed - used to for temporal region-joining.</param>
        private void OnDrawReadAlongHighlightRectangle(TextPosition textPosition, Rect blockRectangle, Rect wordRectangle, string word)
        {
            _eventAggregator.Publish(new AudioHighlightMessage(textPosition, blockRectangle, wordRectangle, word));
        }

        #endregion
    }
}
