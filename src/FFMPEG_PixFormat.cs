/// <summary>
/// Pixel layout of the frames handed to ffmpeg_writer_Init; _FLIP frames are bottom-up (as read back
/// from the GPU) and are turned upright by the writer.
/// </summary>
public enum FFMPEG_PixFormat
{
    FORMATE_BGRA_FLIP = 1,
}
