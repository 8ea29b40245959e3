/*
 * Records the default microphone to a WAV file with NAudio and plays that file back. BeginRecord
 * deletes any old file, opens a writer and starts capture. Data callbacks then append to the file
 * unless recording is paused. StopRecord blocks until the capture's stopped event has flushed and
 * closed the writer. PlayWave opens the same file and returns its length in whole seconds;
 * PlayWaveFromPosition seeks within it, and StopPlayWave releases the player and reader.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;
using System;
using System.IO;
using System.Threading;

namespace SmartNoiseCancelledAddin
{
    public class RecordHelper
    {
        /// <summary>
        /// The vendor only affects the capture format in BeginRecord. Value 3 records 16 kHz mono
        /// PCM; any other value records 48 kHz stereo IEEE float.
        /// </summary>
        public enum Vendor
        {
            Elevoc = 1,
            Forte = 2,
            AISpeech = 3
        }

        private WaveInEvent _capture;
        private WaveFileWriter _writer;
        private WaveFileReader _reader;
        private WaveOut _waveOut;
        private string _savefilepath;
        private bool _paused;
        private Vendor _vendor;

        public bool MicrophoneMute { get; private set; }

        /// <summary>
        /// Starts unsignaled. Capture_RecordingStopped sets it once the writer is closed, and
        /// StopRecord resets it and then waits on it.
        /// </summary>
        private ManualResetEvent _manualResetEvent = new ManualResetEvent(false);

        public RecordHelper(int vendorId, string savefilepath)
        {
            _vendor = (Vendor)vendorId;
            _savefilepath = savefilepath;
            InitializeCapture();
            // Mute state is read here and again at each BeginRecord, so MicrophoneMute shows the
            // state at the last recording start, not the live state.
            MicrophoneMute = GetMicrophoneMuteStatus();
        }

        public void BeginRecord()
        {
            MicrophoneMute = GetMicrophoneMuteStatus();
            // A new WaveInEvent is created for every recording, so the handlers below attach to a
            // fresh object. Any previous capture is disposed first.
            _capture?.Dispose();
            _capture = new WaveInEvent();
            if (_vendor == Vendor.AISpeech)
            {
                _capture.WaveFormat = new WaveFormat(16000, 1);
            }
            else
            {
                _capture.WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(48000, 2);
            }
            DeleteRecordFile();
            _writer = new WaveFileWriter(_savefilepath, _capture.WaveFormat);
            _capture.DataAvailable += RecordAudio_DataAvailable;
            _capture.RecordingStopped += Capture_RecordingStopped;
            _capture.StartRecording();
            LogUtil.Logger.Error("Aispeech Start Recording, save path:" + _savefilepath);
        }

        /// <summary>
        /// Pausing does not stop capture. RecordAudio_DataAvailable drops buffers while the flag is
        /// set, so the file leaves out the paused span.
        /// </summary>
        public void PauseRecord()
        {
            _paused = true;
        }

        public void RestoreRecord()
        {
            _paused = false;
        }

        public void StopRecord()
        {
            try
            {
                // The event is reset before StopRecording so that the wait below returns only for
                // this stop's RecordingStopped. If no capture exists, no wait is made, because no
                // stopped event would arrive.
                _manualResetEvent.Reset();
                _capture?.StopRecording();
                if (_capture != null)
                {
                    _manualResetEvent.WaitOne();
                }
            }
            catch
            {
            }
        }

        public bool GetMicrophoneMuteStatus()
        {
            var enumerator = new MMDeviceEnumerator();
            var device = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia);
            bool mute = device.AudioEndpointVolume.Mute;
            device.Dispose();
            enumerator.Dispose();
            return mute;
        }

        public int PlayWave()
        {
            _reader?.Dispose();
            _waveOut?.Dispose();
            _reader = new WaveFileReader(_savefilepath);
            _reader.CurrentTime = new TimeSpan(0, 0, 0, 0, 0);
            _waveOut = new WaveOut();
            _waveOut.Init(_reader);
            _waveOut.Play();
            // Convert.ToInt32 rounds to the nearest whole second, with halves going to even. For
            // example, 12.6 s gives 13 and 12.5 s gives 12.
            return Convert.ToInt32(_reader.TotalTime.TotalSeconds);
        }

        public void PlayWaveFromPosition(int seconds)
        {
            // Needs an earlier PlayWave, because _waveOut and _reader are used here without null
            // checks. The player is stopped, then re-initialised on the repositioned reader.
            _waveOut.Stop();
            // Seconds count from the start of the file; for example, 75 gives a position of 1 min
            // 15 s.
            _reader.CurrentTime = new TimeSpan(0, 0, seconds);
            _waveOut.Init(_reader);
            _waveOut.Play();
        }

        public void StopPlayWave()
        {
            _waveOut?.Stop();
            _waveOut?.Dispose();
            _waveOut = null;
            _reader?.Dispose();
            _reader = null;
        }

        private void InitializeCapture()
        {
            DeleteRecordFile();
        }

        private void RecordAudio_DataAvailable(object sender, WaveInEventArgs e)
        {
            if (!_paused)
            {
                _writer?.Write(e.Buffer, 0, e.BytesRecorded);
            }
        }

        /// <summary>
        /// Runs on NAudio's stopped event. Flushing and disposing the writer here finishes the WAV
        /// file before Set releases the thread waiting in StopRecord.
        /// </summary>
        private void Capture_RecordingStopped(object sender, StoppedEventArgs e)
        {
            try
            {
                _capture?.Dispose();
                _capture = null;
                _writer?.Flush();
                _writer?.Dispose();
                _writer = null;
                _manualResetEvent.Set();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error(ex.ToString());
            }
        }

        private void DeleteRecordFile()
        {
            // Failures to delete are logged and swallowed rather than thrown to the caller.
            if (File.Exists(_savefilepath))
            {
                try
                {
                    File.Delete(_savefilepath);
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error(ex.ToString());
                }
            }
        }
    }
}
