/*
 * Builds ffmpeg script definitions for a mixed video. One input video is trimmed, scaled and
 * resampled, then a chain of overlay filters lays a frei0r-drawn layer, picture-in-picture videos
 * and title stills over it, ending at a source flagged as final. Concat merges a second such
 * script into the first: it redirects each script's final output into an hstack or vstack and adds
 * audio passthrough or amix. UseExplicitMapping instead routes the final video to a named video
 * output and one audio source to an audio output. Both extensions find the graph to rewire by its
 * IsFinal output, so a script built as GenerateScriptDefinition builds it must already exist.
 */
using BrivoVio.Library.Extension;
    using BrivoVio.Library.Movie.FFmpeg;
    using BrivoVio.Library.Movie.Hud;
    using BrivoVio.Library.Movie.Mixer;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;

namespace BrivoVio.Library.Movie;
internal static class MovieFilterGenerator {
        /// <summary>
        /// Builds a script for the video at videoIndex and throws if options is null or the index
        /// yields no video. Inputs are numbered through srcId in the order they are added, starting
        /// at 0 for the main video, so later code can refer to that main input as index 0.
        /// </summary>
        public static ScriptDefinition GenerateScriptDefinition(MovieMixerOptions options, int videoIndex) {
            if(options == null) {
                throw new ArgumentNullException(nameof(options));
            }
            var targetVideo = options.GetVideo(videoIndex);
            if(targetVideo == null) {
                throw new ArgumentOutOfRangeException(nameof(videoIndex));
            }
            ScriptDefinition scriptDefinition = new() {
                OutputFilePath = options.OutputFilePath,
            };

            var srcId = 0;
            var source = new FileSource(srcId++, 0) {
                FileName = targetVideo.VideoPath,
                StreamSpecifier = "v",
            };
            scriptDefinition.FileSources.Add(source);

            // Seeks back by BeforeMargin and forward by SectorOffset so the clip starts just
            // before the line; StartLineTime 60 s, SectorOffset 2 s and BeforeMargin 5 s give ss
            // 57.
            var lastSourceTime = targetVideo.StartLineTime + targetVideo.SectorOffset - options.BeforeMargin;
            source.LoadParameters.Add($"ss {lastSourceTime.TotalSeconds.ToString(CultureInfo.InvariantCulture)}");
            // Length covers the content plus both margins, minus the offset already skipped;
            // ContentLength 90 s, AfterMargin 3 s and the numbers above give 90+3+5-2 = 96 s.
            var lastSourceLength = targetVideo.ContentLength + options.AfterMargin + options.BeforeMargin - targetVideo.SectorOffset;
            source.LoadParameters.Add($"t {lastSourceLength.TotalSeconds.ToString(CultureInfo.InvariantCulture)}");

            // The same length is also set as an output duration, so the encoded result is capped
            // at it.
            scriptDefinition.AfterArguments.AddPair("t", lastSourceLength.TotalSeconds.ToString(CultureInfo.InvariantCulture));

            //まず前提としてリサイズをする
            var firstScale = new CommonVideoFilterchain("scale", $"{options.VideoWidth}");
            // The height goes in as a key with no value; the overlay coordinates below use the
            // same pattern.
            firstScale.Parameters.AddPair($"{options.VideoHeight}", "");
            source.Filters.Add(firstScale);

            // Resamples the main video to options.Fps, the same rate the PiP inputs are converted
            // to.
            var fpsFilter = new CommonVideoFilterchain("fps", $"{options.Fps}"); //重い
            source.Filters.Add(fpsFilter);

            // Every OverlayFilter built here uses this as its Name, so each entry in lastFilters
            // becomes an overlay filter.
            var lastOutputName = "overlay";
            var lastFilters = new List<OverlayFilter>();

            // A blank lavfi nullsrc at the output size, with its rate capped at 30 (Fps 60 gives
            // r=30), lasting the clip length; the frei0r plugin draws onto it using the container
            // path.
            var filterSource = new FileSource(srcId++, 0) {
                FileName = $"nullsrc=s={options.VideoWidth}x{options.VideoHeight}:r={Math.Min(30,options.Fps)}",
            };
            filterSource.Filters.Add(new CommonVideoFilterchain("null"));
            filterSource.LoadParameters.Add($"f lavfi");
            filterSource.LoadParameters.Add($"t {lastSourceLength.TotalSeconds.ToString(CultureInfo.InvariantCulture)}");
            scriptDefinition.FileSources.Add(filterSource);
            // The path is Base64-escaped, so characters that filtergraph syntax treats specially
            // cannot break the parameter.
            var frei0rFilter = new CommonVideoFilterchain("frei0r", "brivovio");
            frei0rFilter.Parameters.AddPair(targetVideo.ContainerPath.Frei0rEscape(), "");
            filterSource.Filters.Add(frei0rFilter);
            // This layer is the first overlay, so it sits directly above the main video and under
            // every PiP or title added after it.
            var overlayInputDummyFilter = new OverlayFilter() {
                OverlayInputSource = filterSource,
                Name = lastOutputName,
            };
            lastFilters.Add(overlayInputDummyFilter);

            //クレジットより上の画像たちをオーバーレイ重畳
            
            foreach(var edit in targetVideo.EditorLayouts) {
                // Width is rounded to a multiple of 8 and height follows by the same ratio. A 300
                // px layout width gives 300/8 = 37.5, which rounds to 38, so the width is 304 px
                // and the height is multiplied by 304/300.
                var width = (int)Math.Round(edit.GetWidthPx(options.VideoWidth) / 8.0) * 8;
                var scale = width / edit.GetWidthPx(options.VideoWidth);
                var height = (int)Math.Round(edit.GetHeightPx(options.VideoHeight) * scale);

                // One scale filter object is made for each layout and is attached to at most one
                // source below.
                var scaleFilter = new CommonVideoFilterchain("scale", $"{width}");
                scaleFilter.Parameters.AddPair($"{height}", "");


                switch(edit.Category) {
                    case HudCategory.PiP:
                    case HudCategory.MirrorPiP: {
                        if(!string.IsNullOrWhiteSpace(edit.SpecificPath)) {
                            var pipLayout = (OverlayHudLayout)edit;
                            // PiP layers are skipped when the path is empty or the file does not
                            // exist.
                            if(!string.IsNullOrEmpty(pipLayout.SpecificPath) && File.Exists(pipLayout.SpecificPath)) {
                                var pipSource = new FileSource(srcId++, 0) {
                                    FileName = edit.SpecificPath,
                                    StreamSpecifier = "v",
                                };
                                // The PiP video is seeked with the same offset and margin as the
                                // main video, so both play in step from VideoSeekTime.
                                pipSource.LoadParameters.Add($"ss {(pipLayout.VideoSeekTime + targetVideo.SectorOffset - options.BeforeMargin).TotalSeconds.ToString(CultureInfo.InvariantCulture)}");
                                scriptDefinition.FileSources.Add(pipSource);
                                // Paints a 1-pixel border of fixed color on each side. It runs
                                // after scaling, so the border stays one pixel wide in the output.
                                var fillFilter = new CommonVideoFilterchain("fillborders");
                                fillFilter.Parameters.AddPair("left", "1");
                                fillFilter.Parameters.AddPair("top", "1");
                                fillFilter.Parameters.AddPair("right", "1");
                                fillFilter.Parameters.AddPair("bottom", "1");
                                fillFilter.Parameters.AddPair("mode", "fixed");
                                fillFilter.Parameters.AddPair("color", "696969");
                                pipSource.Filters.Add(scaleFilter);
                                pipSource.Filters.Add(fillFilter);
                                pipSource.Filters.Add(new CommonVideoFilterchain("fps", options.Fps.ToString(CultureInfo.InvariantCulture))); //重い
                                // Mirror layouts also flip the PiP horizontally after the border
                                // is drawn.
                                if(edit.Category == HudCategory.MirrorPiP) {
                                    var mirrorFilter = new CommonVideoFilterchain("hflip");
                                    pipSource.Filters.Add(mirrorFilter);
                                }
                                var pipFilter = new OverlayFilter() {
                                    OverlayInputSource = pipSource,
                                    Name = lastOutputName,
                                };
                                // Left and Top are scaled by the frame size and rounded to whole
                                // pixels; Left 0.25 on a 1920 width places the PiP at x 480.
                                pipFilter.Parameters.AddPair(Math.Round(pipLayout.Left * options.VideoWidth).ToString(CultureInfo.InvariantCulture), "");
                                pipFilter.Parameters.AddPair(Math.Round(pipLayout.Top * options.VideoHeight).ToString(CultureInfo.InvariantCulture), "");
                                lastFilters.Add(pipFilter);
                            }
                        }
                    }
                    break;
                    case HudCategory.TitleImage:
                    case HudCategory.TitleText: {
                        var stillLayout = (OverlayHudLayout)edit;
                        // Titles whose file is missing or whose path is empty are skipped.
                        if(!string.IsNullOrEmpty(edit.SpecificPath) && File.Exists(edit.SpecificPath)) {
                            var stillSource = new FileSource(srcId++, 0) {
                                FileName = edit.SpecificPath,
                            };
                            // loop 1 repeats the single image so it can be overlaid for the whole
                            // clip.
                            stillSource.LoadParameters.Add("loop 1");
                            scriptDefinition.FileSources.Add(stillSource);
                            stillSource.Filters.Add(scaleFilter);
                            var stillFilter = new OverlayFilter() {
                                OverlayInputSource = stillSource,
                                Name = lastOutputName,
                            };
                            // Unlike PiP, these coordinates are not rounded, so fractional pixel
                            // values are passed as they are.
                            stillFilter.Parameters.AddPair((edit.Left * options.VideoWidth).ToString(CultureInfo.InvariantCulture), "");
                            stillFilter.Parameters.AddPair((edit.Top * options.VideoHeight).ToString(CultureInfo.InvariantCulture), "");
                            // A positive Length shows the title only while t <= Length seconds (5
                            // s gives lte(t,5)); zero leaves it shown throughout.
                            if(stillLayout.Length > TimeSpan.Zero) {
                                stillFilter.Parameters.AddPair("enable", "lte(t," + stillLayout.Length.TotalSeconds.ToString(CultureInfo.InvariantCulture) + ")");
                            }
                            lastFilters.Add(stillFilter);
                        }
                    }
                    break;
                    // These categories add no input or overlay here.
                    case HudCategory.Unspecified:
                        break;
                    case HudCategory.CourseMap:
                        break;
                    case HudCategory.SectorTime:
                        break;
                    case HudCategory.SpeedMeter:
                        break;
                    case HudCategory.Accelerometer:
                        break;
                    case HudCategory.CornerSpeed:
                        break;
                    case HudCategory.LapTime:
                        break;
                    case HudCategory.Trip:
                        break;
                    case HudCategory.SpeedGraph:
                        break;
                    default:
                        break;
                }
            }

            // Links the overlays in list order, starting from the main video, so each one draws on
            // top of the previous result.
            lastFilters.ToChain(source);
            scriptDefinition.Filtergraphs.AddRange(lastFilters);

            // The last overlay feeds this source, which is marked IsFinal; Concat and
            // UseExplicitMapping use that flag to find the graph they rewire.
            var lastSource = new StreamSource("last-source") {
                IsFinal = true,
            };
            lastSource.Filters.Add(new CommonVideoFilterchain("null"));

            if(lastFilters.Count >= 1) {
                lastFilters[lastFilters.Count - 1].OutputSource = lastSource;
            } else {
                scriptDefinition.Filtergraphs.Add(new CommonVideoFiltergraph(source, lastSource) { Name = "null" });
            }

            return scriptDefinition;
        }

        /// <summary>
        /// Appends addScript's inputs and graphs to baseScript and joins both videos side by side
        /// (hstack) or one above the other (vstack). baseScript needs at least one file source and
        /// a graph with a final output. addScript's source objects are renumbered in place and then
        /// shared with baseScript.
        /// </summary>
        public static void Concat(this ScriptDefinition baseScript, ScriptDefinition addScript, bool isVerticalStack, bool isMixAudio) {
            var culture = CultureInfo.InvariantCulture;
            // New input indices continue after the highest one in use; base indices 0..2 make
            // addScript's inputs start at 3.
            var srcId = baseScript.FileSources.Max(x => x.VideoIndex) + 1;
            var baseConcatFilterStart = new ThroughSource("__concat-baseScript");
            var addConcatFilterStart = new ThroughSource("__concat-addScript");

            //追加前スクリプトに貼る
            if(baseScript.Filtergraphs.First(x => x.GetAllOutputSources().Any(a => a.IsFinal)) is ManagedFiltergraph graph) {
                graph.OutputSource = baseConcatFilterStart;
            }

            foreach(var item in addScript.FileSources) {
                item.VideoIndex = srcId++;
                baseScript.FileSources.Add(item);
            }
            foreach(var filter in addScript.Filtergraphs) {
                baseScript.Filtergraphs.Add(filter);

                if(filter is ManagedFiltergraph fgraph) {
                    //途中から
                    if(fgraph.OutputSource?.IsFinal ?? false) {
                        fgraph.OutputSource = addConcatFilterStart;
                    }
                }

            }

            // Audio is taken from input 0, the base script's main video.
            var baseAudioSource = new FileSource(0, 0) {
                StreamSpecifier = "a",
            };
            baseAudioSource.Filters.Add(new CommonVideoFilterchain("anull"));
            baseScript.FileSources.Add(baseAudioSource);

            //音声の抽出はコストが高いので、ちゃんと必要な軌跡だけ取り出す
            //同じソースから異なるAVFrameGraphにわたしても参照しているレイヤーが同じのため、うまく機能してくれない。だから発ソース辺りをAudioFilterGraphはつける
            var addAudioSource = new FileSource(addScript.FileSources[0].VideoIndex, 1);
            if(isMixAudio) {
                addAudioSource.Filters.Add(new CommonVideoFilterchain("anull"));
                baseScript.FileSources.Add(addAudioSource);
            }

            //追加
            var videoOutputFilter = new ThroughSource("video-output");
            // Stacks the two redirected videos into video-output.
            var concatFilter = new OverlayFilter() {
                Name = isVerticalStack ? "vstack" : "hstack",
                InputSource = baseConcatFilterStart,
                OverlayInputSource = addConcatFilterStart,
                OutputSource = videoOutputFilter,
            };
            baseScript.Filtergraphs.Add(concatFilter);

            var audioOutputFilter = new ThroughSource("audio-output");
            var nopAudioFilter = new CommonVideoFiltergraph(baseAudioSource, audioOutputFilter) { Name = "anull" };

            // When mixing, amix combines both audio inputs into audio-output; otherwise the base
            // audio passes through anull.
            if(isMixAudio) {
                var audioMix = new OverlayFilter("amix", baseAudioSource, addAudioSource, audioOutputFilter);
                baseScript.Filtergraphs.Add(audioMix);
            } else {
                baseScript.Filtergraphs.Add(nopAudioFilter);
            }

            //if necesarry padding command
            if(baseScript.AfterArguments.Any(pair => pair.Key == "t") &&
                addScript.AfterArguments.Any(pair => pair.Key == "t")) {
                var baseTimeParam = baseScript.AfterArguments.Single(pair => pair.Key == "t");
                if(double.Parse(baseTimeParam.Value, culture) <
                    double.Parse(addScript.AfterArguments.Single(pair => pair.Key == "t").Value, culture)) {
                    baseScript.AfterArguments.Remove(baseTimeParam);
                    baseScript.AfterArguments.AddPair(baseTimeParam.Key, addScript.AfterArguments.Single(pair => pair.Key == "t").Value);

                    nopAudioFilter.Name = "apad";
                    nopAudioFilter.Parameters.AddPair("whole_dur", addScript.AfterArguments.Single(pair => pair.Key == "t").Value);
                }
            }

            baseScript.HasAudioMixer = true;
        }

        ///<summary>継承音声で再生できない時は明示的にマッピングしてください // override audio by explicit mapping</summary>
        public static void UseExplicitMapping(this ScriptDefinition baseScript, ISource audioSource) {
            var videoOutputFilter = new ThroughSource("video-output");

            if(baseScript.Filtergraphs.First(x => x.GetAllOutputSources().Any(a => a.IsFinal)) is ManagedFiltergraph graph) {
                graph.OutputSource = videoOutputFilter;
            }


            if(!baseScript.FileSources.Contains(audioSource)) {
                if(audioSource is FileSource fsource) {
                    if(fsource.Filters.Count == 0) {
                        fsource.Filters.Add(new CommonVideoFilterchain("anull"));
                    }
                    baseScript.FileSources.Add(fsource);
                }
            }

            var audioOutputFilter = new ThroughSource("audio-output");

            var nopAudioFilter = new CommonVideoFiltergraph(audioSource, audioOutputFilter) { Name = "anull" };

            baseScript.Filtergraphs.Add(nopAudioFilter);

            baseScript.HasAudioMixer = true;
        }
    }
/// <summary>
/// Helpers for wiring overlay filters into a chain and for escaping frei0r parameters.
/// </summary>
internal static class MovieFilterGeneratorExtension {

        /// <summary>
        /// Sets the first filter's input to input and joins each neighbouring pair through a new
        /// ThroughSource named chain-source- plus a random 4-digit number. The last filter's output
        /// is left for the caller to set, and an empty list is left unchanged.
        /// </summary>
        public static void ToChain(this IList<OverlayFilter> filters, ISource input) {
            if(filters == null) {
                throw new ArgumentNullException(nameof(filters));
            }
            if(input == null) {
                throw new ArgumentNullException(nameof(input));
            }

            var random = new Random();
            if(filters.Count >= 1) {
                filters[0].InputSource = input;
            }
            for(int i = 1; i < filters.Count; i++) {
                var source = new ThroughSource($"chain-source-{random.Next(1000, 9999)}");
                filters[i - 1].OutputSource = source;
                filters[i].InputSource = source;
            }
        }


        /// <summary>
        /// The UTF-8 bytes, written without a byte order mark, are Base64-encoded, and the '='
        /// padding becomes '*', so the value holds no '=', which filtergraph syntax uses between
        /// option names and values.
        /// </summary>
        public static string Frei0rEscape(this string value) {
            return Convert.ToBase64String(new UTF8Encoding(false).GetBytes(value))
                .Replace("=", "*", StringComparison.InvariantCulture)
                .Replace(@"\", "/", StringComparison.InvariantCulture);
        }
    }
