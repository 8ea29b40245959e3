/*
 * Lists image types keyed by their first two file bytes, such as 0xFFD8 for JPEG, each tagged with
 * its extension. Also lists the outcomes of setting a custom logo.
 */
namespace SelveZo.SystemUtil
{
    public enum FileExtension
    {
        [EnumDisplay(".jpg")]
        JPEG = 0xffd8,
        [EnumDisplay(".gif")]
        GIF = 0x4749,
        [EnumDisplay(".png")]
        PNG = 0x8950,
        [EnumDisplay(".bmp")]
        BMP = 0x424d,
    }

    public enum LogoSettingError
    {
        None = 0,
        FileNotExist,
        NotRealImage,
        OverLength,
        WidthOverSize,
        HeightOverSize,
        UnsupportedImage,
        GetLogoInfoFailed,
        SetBiosFailed,
        CalcSHA256Failed,
        SelectedFileChanged,
        OtherException,
    }
}
