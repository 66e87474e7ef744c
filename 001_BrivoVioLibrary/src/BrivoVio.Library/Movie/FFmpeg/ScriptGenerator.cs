/*
 * Builds the text of an FFmpeg filter graph and the matching command line from a ScriptDefinition.
 * Generate writes each source's own filter chain from its LinkLabel to its ProcessedLinkLabel,
 * then the Value of each filtergraph, then a closing step for the final source. GenerateArguments
 * puts options in the order FFmpeg applies them: global and hardware options, then per-input
 * options followed by each -i, then output options, and the output target last. It points
 * -/filter_complex at filterPath, so the text from Generate is expected to be saved to that file
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BrivoVio.Library.Movie.FFmpeg
{
    public class ScriptGenerator
    {
        private readonly ScriptDefinition definition;
        /// <summary>
        /// Wraps paths so that spaces inside them stay within one argument.
        /// </summary>
        private readonly string quoteChar = "\"";

        public ScriptGenerator()
        {
            this.definition = new ScriptDefinition();
        }

        public ScriptGenerator(ScriptDefinition definition)
        {
            this.definition = definition;
        }

        /// <summary>
        /// The set keeps a source that appears in several filtergraphs from being written more than
        /// once.
        /// </summary>
        private HashSet<ISource> GetAllSources()
        {
            var sources = new HashSet<ISource>(this.definition.FileSources);
            foreach (var filterGraph in this.definition.Filtergraphs)
            {
                foreach (var source in filterGraph.GetAllInputSources())
                {
                    if (!sources.Contains(source)) { sources.Add(source); }
                }
                foreach (var source in filterGraph.GetAllOutputSources())
                {
                    if (!sources.Contains(source)) { sources.Add(source); }
                }
            }

            return sources;
        }

        /// <summary>
        /// isFormat only adds line breaks for readability.
        /// </summary>
        public string Generate(bool isFormat)
        {
            var graph = new StringBuilder();

            var sources = GetAllSources();
            // チェーン設定
            foreach (var source in sources)
            {
                var chainProxy = new StringBuilder();

                // A source without filters writes nothing here.
                if (source.Filters.Any())
                {
                    // この元ソース初回処理の場合、LinkLabelで開始
                    chainProxy.Append(source.LinkLabel);
                    foreach (var filter in source.Filters)
                    {
                        chainProxy.Append(filter.Value);
                    }
                    // 最後の,は不要なので除去
                    graph.Append(chainProxy.ToString().TrimEnd(','));

                    graph.Append(source.ProcessedLinkLabel);
                    graph.Append(';');
                    if (isFormat)
                    {
                        graph.AppendLine();
                    }
                }
            }

            if (isFormat)
            {
                graph.AppendLine();
                graph.AppendLine();
            }

            foreach (var filter in this.definition.Filtergraphs)
            {
                if (filter is OverlayFilter overlayFilter && overlayFilter.InputSource != null && overlayFilter.OverlayInputSource != null)
                {
                    graph.Append(overlayFilter.Value);
                    if (isFormat)
                    {
                        graph.AppendLine();
                    }
                }
                else
                {
                    graph.Append(filter.Value);
                    if (isFormat)
                    {
                        graph.AppendLine();
                    }
                }
            }

            if (isFormat)
            {
                graph.AppendLine();
                graph.AppendLine();
            }

            // 出力先チェーン追加
            var outputSource = sources.FirstOrDefault(x => x.IsFinal);
            if (outputSource != null)
            {
                graph.Append(outputSource.ProcessedLinkLabel);
                graph.Append("null");
            }

            // With an audio mixer, surrounding whitespace and semicolons are removed. The same
            // flag makes GenerateArguments map the [video-output] and [audio-output] labels.
            return this.definition.HasAudioMixer ? graph.ToString().Trim().Trim(';') : graph.ToString();
        }

        /// <summary>
        /// The null check comes after the builder is created but before profile is read.
        /// </summary>
        public string GenerateArguments(string filterPath, EncodeProfile profile)
        {
            var sb = new StringBuilder();
            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }

            // The value "pipe" sends output to "-", which is FFmpeg's standard output, instead of
            // a file.
            bool fileOutput = this.definition.OutputFilePath != "pipe";

            // Uses the device name as both the type and the name, so "qsv" gives "-init_hw_device
            // qsv=qsv:hw -filter_hw_device qsv ".
            if (!string.IsNullOrWhiteSpace(profile.FilterHwDevice))
            {
                // qsvエラー対応
                sb.Append("-init_hw_device ");
                sb.Append(profile.FilterHwDevice);
                sb.Append("=");
                sb.Append(profile.FilterHwDevice);
                sb.Append(":hw");
                sb.Append(" ");
                sb.Append("-filter_hw_device ");
                sb.Append(profile.FilterHwDevice);
                sb.Append(" ");
            }
            if (!string.IsNullOrWhiteSpace(profile.Hwaccel))
            {
                sb.Append("-hwaccel ");
                sb.Append(profile.Hwaccel);
                sb.Append(" ");
            }

            if (this.definition.BeforeArguments.Count >= 1)
            {
                // Each key gets a dash, and a value follows only when it is non-empty, so {"ss",
                // "10"} gives "-ss 10 ".
                foreach (var pair in this.definition.BeforeArguments)
                {
                    sb.Append("-");
                    sb.Append(pair.Key);
                    if (!string.IsNullOrEmpty(pair.Value))
                    {
                        sb.Append(" ");
                        sb.Append(pair.Value);
                    }
                    sb.Append(" ");
                }
            }

            foreach (var file in this.definition.FileSources)
            {
                // A source with no file name adds no input and none of its LoadParameters.
                if (!string.IsNullOrWhiteSpace(file.FileName))
                {
                    foreach (var args in file.LoadParameters)
                    {
                        sb.Append("-");
                        sb.Append(args);
                        sb.Append(" ");
                    }

                    sb.Append("-i ");
                    sb.Append(this.quoteChar);
                    sb.Append(file.FileName);
                    sb.Append(this.quoteChar);
                    sb.Append(" ");
                }
            }

            sb.Append("-f ");
            sb.Append(profile.Format);
            sb.Append(" ");

            if (!string.IsNullOrEmpty(profile.VideoCodec))
            {
                sb.Append("-c:v ");
                sb.Append(profile.VideoCodec);
                sb.Append(" -c:a ");
                sb.Append(profile.AudioCodec);
                sb.Append(" ");
            }

            // Profile parameters are added verbatim, with no dash added, unlike the dictionary
            // arguments.
            foreach (var args in profile.SpecificParams)
            {
                sb.Append(args);
                sb.Append(" ");
            }

            // The -/ prefix makes FFmpeg read the filter_complex value from the file at
            // filterPath.
            sb.Append("-/filter_complex ");
            sb.Append(this.quoteChar);
            sb.Append(filterPath);
            sb.Append(this.quoteChar);
            sb.Append(" ");

            if (this.definition.AfterArguments.Count >= 1)
            {
                foreach (var pair in this.definition.AfterArguments)
                {
                    sb.Append("-");
                    sb.Append(pair.Key);
                    if (!string.IsNullOrEmpty(pair.Value))
                    {
                        sb.Append(" ");
                        sb.Append(pair.Value);
                    }
                    sb.Append(" ");
                }
            }

            if (this.definition.HasAudioMixer)
            {
                sb.Append(" -map \"[video-output]\" -map \"[audio-output]\" ");
            }

            if (fileOutput)
            {
                // -y makes FFmpeg overwrite an existing output file without asking.
                sb.Append("-y ");
                sb.Append(this.quoteChar);
                sb.Append(this.definition.OutputFilePath);
                sb.Append(this.quoteChar);
            }
            else
            {
                sb.Append("- ");
            }
            return sb.ToString();
        }
    }
}
