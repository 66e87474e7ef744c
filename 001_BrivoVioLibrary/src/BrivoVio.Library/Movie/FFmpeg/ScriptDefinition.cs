/*
 * Mutable holder for the parts of one FFmpeg run: before and after argument lists, file sources,
 * filters, output path and an audio-mixer flag. The constructor creates every list empty, so
 * callers can add to them without null checks.
 */
using System.Collections.Generic;

namespace BrivoVio.Library.Movie.FFmpeg
{
    public class ScriptDefinition
    {
        public ScriptDefinition()
        {
            BeforeArguments = new List<KeyValuePair<string, string>>();
            FileSources = new List<FileSource>();
            Filtergraphs = new List<ManagedFilter>();
            AfterArguments = new List<KeyValuePair<string, string>>();
            OutputFilePath = "";
        }

        public List<KeyValuePair<string, string>> BeforeArguments { get; }
        public List<FileSource> FileSources { get; }
        public List<ManagedFilter> Filtergraphs { get; }
        public List<KeyValuePair<string, string>> AfterArguments { get; }
        public string OutputFilePath { get; set; }
        public bool HasAudioMixer { get; set; }
    }
}
