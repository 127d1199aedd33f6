using System;
using JoinFine.Core.Imaging;
using JoinFine.Core.Layout;

namespace JoinFine.Core;

/// <summary>
/// Constants shared across the whole app.
/// </summary>
public static class JoinConstants {
  /// <summary>
  /// Arrangement rules.
  /// </summary>
  public static class Arrangement {
    /// <summary>
    /// The smallest number of images allowed in one row.
    /// </summary>
    public const int MinPerRow = 1;
  }

  /// <summary>
  /// How encoders are tuned when they write the collage.
  /// </summary>
  public static class Imaging {
    /// <summary>
    /// Output quality this app starts with, used for every format that takes one.
    /// </summary>
    public const int DefaultQuality = 90;

    /// <summary>
    /// The lowest acceptable quality.
    /// </summary>
    public const int MinQuality = 1;

    /// <summary>
    /// The highest acceptable quality.
    /// </summary>
    public const int MaxQuality = 100;

    /// <summary>
    /// The fixed quality setting used when writing PNG files.
    /// </summary>
    public const int PngQuality = 35;

    /// <summary>
    /// JPEG XL's effort: how long it spends squeezing the file.
    /// </summary>
    public const string JxlEffortDefine = "effort";
    /// <summary>
    /// The value goes under JxlEffortDefine. A low effort like 3 favours encoding time over file
    /// size, which matters with outputs up to Layout.MaxPixels.
    /// </summary>
    public const int JxlEffort = 3;

    /// <summary>
    /// AVIF's speed: how long it spends squeezing the file.
    /// </summary>
    public const string AvifSpeedDefine = "speed";
    /// <summary>
    /// The value goes under AvifSpeedDefine. Unlike effort, a higher speed here means less time
    /// spent squeezing the file, so 8 leans toward fast writes over small files.
    /// </summary>
    public const int AvifSpeed = 8;

    /// <summary>
    /// WebP's partition limit, spelled out so its value is pinned wherever
    /// this app writes the file.
    /// </summary>
    public const string WebPPartitionLimitDefine = "partition-limit";
    /// <summary>
    /// Passed under WebPPartitionLimitDefine. On libwebp's 0 to 100 scale, a higher limit lets the
    /// encoder give up some quality so the first partition stays within its size cap. Larger images
    /// are more likely to need that room.
    /// </summary>
    public const int WebPPartitionLimit = 50;

    /// <summary>
    /// How much larger than the size wanted a JPEG is asked to decode at when
    /// making a thumbnail.
    /// </summary>
    public const double ThumbnailJpegDecodeMargin = 1.4;

    /// <summary>
    /// How much of a JPEG to read when looking for its dimensions: the marker
    /// segment that holds them sits well inside this.
    /// </summary>
    public const int JpegHeadBytes = 65536;

    /// <summary>
    /// The size hint handed to the JPEG decoder, so it can decode scaled down:
    /// <c>{0}x{0}</c>, filled in with the side wanted.
    /// </summary>
    public const string JpegSizeDefine = "size";
    /// <summary>
    /// Both placeholders read argument 0, so the hint is always square. A side of 800 gives
    /// "800x800", and the decoder picks its scale from that single box rather than from separate
    /// width and height.
    /// </summary>
    public const string JpegSizeFormat = "{0}x{0}";

    /// <summary>
    /// How many different sizes a JPEG's scaled decode can come out at.
    /// </summary>
    public const int JpegDecodeSteps = 8;

    /// <summary>
    /// How much larger than the size wanted a JPEG is asked to decode at when
    /// it goes into the collage itself.
    /// </summary>
    public const double JoinJpegDecodeMargin = 4;

    /// <summary>
    /// The fewest threads a picture is ever worked on with, and the default.
    /// </summary>
    public const int MinThreads = 1;

    /// <summary>
    /// Up to this many processors, every one of them is a listed choice.
    /// </summary>
    public const int MaxThreadsListedAll = 8;

    /// <summary>
    /// Above <see cref="MaxThreadsListedAll"/>, successive choices sit this
    /// far apart, and the last one is always the exact processor count, wherever
    /// that lands.
    /// </summary>
    public const int ThreadOptionStep = 4;

    /// <summary>
    /// The most picture there's ever allowed to sit in memory at once, summed
    /// over every file in the batch: 200,000,000 pixels, the same size as
    /// <see cref="Layout.MaxPixels"/>.
    /// </summary>
    public const long MaxHeldPixels = 200_000_000;

    /// <summary>
    /// The most a JPEG's each side can ever be, whatever the collage came out at
    /// — libjpeg-turbo's own limit, so this is the ceiling to check against.
    /// </summary>
    public const int JpegMaxSide = 65500;

    /// <summary>
    /// The most a WebP's each side can ever be, whatever the collage came out at
    /// — libwebp's own limit, so this is the ceiling to check against.
    /// </summary>
    public const int WebPMaxSide = 16383;

    /// <summary>
    /// The most an AVIF's each side can ever be, whatever the collage came out
    /// at, so this is the ceiling to check against.
    /// </summary>
    public const int AvifMaxSide = 65536;

    /// <summary>
    /// The most a GIF's each side can ever be, whatever the collage came out
    /// at — the GIF spec's own limit (a screen descriptor's dimensions are
    /// each a 16-bit field), so this is the ceiling to check against.
    /// </summary>
    public const int GifMaxSide = 65535;

    /// <summary>
    /// The name the output is written under before a successful run moves it
    /// onto the real output path. <c>{0}</c> is the real output's file name
    /// (with its extension), <c>{1}</c> the format's own.
    /// </summary>
    public const string TempNameFormat = "{0}.{1}.tmp";
  }

  /// <summary>
  /// The layout itself: every rectangle, gap and range the planner looks at
  /// when it decides where images go and how far apart they sit.
  /// </summary>
  public static class Layout {
    /// <summary>
    /// The fewest pixels a layout's width, height, gap or one image's
    /// arranged size can be. Below this, each side is clamped up to it
    /// rather than left to turn into a zero-sized decode or division.
    /// </summary>
    public const int MinPixels = 1;

    /// <summary>
    /// How every pixel length the planner puts together snaps onto a whole
    /// pixel: like PHP's round(), halfway cases go out, never toward zero.
    /// </summary>
    public const System.MidpointRounding PixelRounding = MidpointRounding.AwayFromZero;

    /// <summary>
    /// The starting widths for FixedWidth mode and heights for FixedHeight mode. Both lie between
    /// MinPixels and MaxFixedLength. Only the chosen side is fixed, and the other side of each
    /// image follows its own aspect ratio.
    /// </summary>
    public const int DefaultFixedWidth = 1920;
    public const int DefaultFixedHeight = 1080;

    /// <summary>
    /// The longest a fixed side can be set to.
    /// </summary>
    public const int MaxFixedLength = 50_000;

    /// <summary>
    /// Zero leaves the images edge to edge, and the default starts the gap there.
    /// </summary>
    public const int NoGap = 0;
    public const int DefaultGap = 0;
    /// <summary>
    /// The largest gap the settings accept, in pixels. Every gap adds to the layout's width or
    /// height, so larger gaps use up more of MaxPixels and of each format's longest allowed side.
    /// </summary>
    public const int MaxGap = 500;

    /// <summary>
    /// The most pixels a layout may have.
    /// </summary>
    public const long MaxPixels = 200_000_000;
  }

  /// <summary>
  /// How numbered replacement files get named.
  /// </summary>
  public static class Naming {
    /// <summary>
    /// <c>{0}</c> is the base name, <c>{1}</c> the number appended to it.
    /// </summary>
    public const string NumberedFormat = "{0} ({1})";

    /// <summary>
    /// The first number tried — Windows duplicates start at 2 as well.
    /// </summary>
    public const int FirstNumber = 2;

    /// <summary>
    /// The highest number tried before giving up, so a folder full of
    /// numbered copies can't make the app spin forever.
    /// </summary>
    public const int LastNumber = 9999;
  }

  /// <summary>
  /// Where app data lives on disk.
  /// </summary>
  public static class Storage {
    /// <summary>
    /// The folder name this app uses inside a user data folder.
    /// </summary>
    public const string AppFolderName = "JoinFine";

    /// <summary>
    /// The settings file's name inside <see cref="AppFolderName"/>.
    /// </summary>
    public const string SettingsFileName = "settings.json";

    /// <summary>
    /// The error log's name inside <see cref="AppFolderName"/>.
    /// </summary>
    public const string ErrorLogFileName = "errors.log";

    /// <summary>
    /// The one previous log kept alongside <see cref="ErrorLogFileName"/>, for
    /// a failure (say) that'd otherwise scroll away.
    /// </summary>
    public const string ErrorLogBackupFileName = "errors.old.log";
  }
}
