/*
 * Checks the MP4 box reader and the mvhd, tkhd, stsz and stco parsers against expected values.
 * Those values are taken independently of the library, from the clip's raw bytes and from
 * ffprobe's packet list. Two hand-built byte arrays cover the header edge cases: a 64-bit size, a
 * size of 0, and a size shorter than the header. Every read shares one stream position, so each
 * list of child boxes has to be read right after seeking to its parent's data.
 */
using System.Buffers.Binary;
using System.Globalization;
using BrivoVio.Library.Gps.Mp4;

namespace BrivoVio.Library.Tests;

public class MovieMp4BoxTests
{
    [Fact]
    public void Boxes_of_an_ffmpeg_mp4_read_time_scale_duration_track_size_sample_sizes_and_chunk_offsets()
    {
        using var temp = new TempFolder();
        var clip = MovieMedia.Clip(temp.Path, "clip.mp4", 2.5);

        // what the file holds, read without the library: mvhd (version 0) time scale and duration, and the
        // video packets' sizes and positions as ffprobe lists them
        var bytes = File.ReadAllBytes(clip);
        // IndexOf finds the type bytes, and +4 steps past them to the version byte.
        var mvhdAt = bytes.AsSpan().IndexOf("mvhd"u8) + 4;
        Assert.Equal(0, bytes[mvhdAt]);
        // In a version 0 mvhd the version and flags, creation time and modification time take 4
        // bytes each, so the time scale sits at +12 and the duration at +16.
        var timeScale = BinaryPrimitives.ReadUInt32BigEndian(bytes.AsSpan(mvhdAt + 12));
        var duration = BinaryPrimitives.ReadUInt32BigEndian(bytes.AsSpan(mvhdAt + 16));
        var packets = MovieMedia.Run("ffprobe", "-v", "error", "-select_streams", "v", "-show_entries", "packet=size,pos", "-of", "compact=p=0", clip)
            .Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(line => line.Split('|').Select(x => x.Split('=')).ToDictionary(x => x[0], x => uint.Parse(x[1], CultureInfo.InvariantCulture)))
            .ToList();
        // The 2.5 s clip gives 25 video packets, and each row becomes a dictionary with "size" and
        // "pos".
        Assert.Equal(25, packets.Count);

        using var stream = File.OpenRead(clip);
        var top = Mp4Box.GetMp4Boxes(stream);
        // The top-level lengths add up to the file length, so the boxes cover the whole file with
        // no gap.
        Assert.Equal(stream.Length, top.Sum(x => (long)x.Length));
        // None of the top-level boxes is large, so each has an 8-byte header.
        Assert.All(top, x => Assert.Equal(x.Length - 8, x.DataLength));
        List<Mp4Box> Children(Mp4Box parent)
        {
            // This skips the parent's header and then reads only DataLength bytes of children, so
            // the read stops at the end of the parent.
            stream.Seek(parent.Index + parent.HeaderLength, SeekOrigin.Begin);
            return Mp4Box.GetMp4Boxes(stream, (long)parent.DataLength);
        }
        Mp4Box Child(Mp4Box parent, string type) => Children(parent).First(x => x.BoxType == type);

        var moov = top.Single(x => x.BoxType == "moov");
        var mvhd = MvhdBox.Load(Child(moov, "mvhd"), stream);
        Assert.Equal(timeScale, mvhd.TimeScale);
        Assert.Equal(duration, mvhd.Duration);
        Assert.Equal(2.5, mvhd.MovieLength.TotalSeconds, 1);
        Assert.Equal(1f, mvhd.Rate);
        Assert.Equal(1f, mvhd.Volume);

        var tracks = Children(moov).Where(x => x.BoxType == "trak").ToList();
        var video = TkhdBox.Load(Child(tracks[0], "tkhd"), stream);
        Assert.Equal(1u, video.TrackId);
        // A track's duration is counted in the movie's time scale, so 2.5 s equals 2.5 ×
        // timeScale.
        Assert.Equal(2.5 * timeScale, video.Duration);
        Assert.Equal((160f, 90f), (video.Width, video.Height));
        Assert.Equal((0, 0, 0f), (video.Layer, video.AlternateGroup, video.Volume));
        var audio = TkhdBox.Load(Child(tracks[1], "tkhd"), stream);
        Assert.Equal(2u, audio.TrackId);
        // The audio track has no size, sits in alternate group 1 and has full volume, while the
        // video track has volume 0.
        Assert.Equal((0f, 0f, 0, 1, 1f), (audio.Width, audio.Height, audio.Layer, audio.AlternateGroup, audio.Volume));

        var stbl = Child(Child(Child(tracks[0], "mdia"), "minf"), "stbl");
        var stsz = StszBox.Load(Child(stbl, "stsz"), stream);
        // Sample sizes match ffprobe's packet sizes one for one and in order.
        Assert.Equal(packets.Select(x => x["size"]), stsz.EntrySize);
        var stco = StcoBox.Load(Child(stbl, "stco"), stream);
        // A chunk may hold several samples, so the test only requires the first offset to be the
        // first packet and every offset to start some packet.
        Assert.Equal(packets[0]["pos"], stco.EntrySize[0]);
        Assert.All(stco.EntrySize, offset => Assert.Contains(packets, x => x["pos"] == offset));
    }

    [Fact]
    public void Mp4Box_reads_a_64_bit_size_and_fails_past_the_end()
    {
        // a 'mdat' box with size 1 and a 64-bit size of 24: 16 header bytes and 8 data bytes
        var bytes = new byte[24];
        BinaryPrimitives.WriteUInt32BigEndian(bytes, 1);
        "mdat"u8.CopyTo(bytes.AsSpan(4));
        BinaryPrimitives.WriteUInt64BigEndian(bytes.AsSpan(8), 24);
        using var stream = new MemoryStream(bytes);

        var box = Mp4Box.GetMp4Boxes(stream).Single();

        // A size of 1 means the real size follows as 8 more bytes: 8 + 8 = 16 header bytes,
        // leaving 24 − 16 = 8 data bytes.
        Assert.Equal(("mdat", 24ul, 8ul, 16u, true), (box.BoxType, box.Length, box.DataLength, box.HeaderLength, box.IsLargeBox));
        // The stream now sits at its end, so one more read has nothing left to read and throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => Mp4Box.GetMp4Box(stream));
        Assert.Throws<ArgumentNullException>(() => Mp4Box.GetMp4Box(null));
    }

    [Fact]
    public void Mp4Box_reads_a_last_box_of_size_0_to_the_end_and_fails_on_a_size_below_its_header()
    {
        // an 8-byte 'free' box, then a 'mdat' box of size 0 with 8 data bytes: it runs to the end of the file
        var bytes = new byte[24];
        BinaryPrimitives.WriteUInt32BigEndian(bytes, 8);
        "free"u8.CopyTo(bytes.AsSpan(4));
        "mdat"u8.CopyTo(bytes.AsSpan(12));
        // Starting at position 8 reads the mdat box directly.
        using var stream = new MemoryStream(bytes) { Position = 8 };

        var last = Mp4Box.GetMp4Box(stream);

        // A size of 0 takes the rest of the stream: 24 − 8 = 16 bytes, of which 8 are data.
        Assert.Equal((8L, 16ul, 8ul), (last.Index, last.Length, last.DataLength));
        stream.Position = 0;
        Assert.Equal(new[] { "free", "mdat" }, Mp4Box.GetMp4Boxes(stream).Select(x => x.BoxType));

        // a size of 4 is shorter than the box's own header
        BinaryPrimitives.WriteUInt32BigEndian(bytes, 4);
        stream.Position = 0;
        // The free box now claims 4 bytes, fewer than its own 8-byte header, so reading it throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => Mp4Box.GetMp4Box(stream));
    }
}
