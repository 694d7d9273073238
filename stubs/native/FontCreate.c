/*
 * Stand-in for the FontCreate.dll data codec that FenlaVex.CommonUtil imports, for Mono on
 * Linux. It compresses with zlib; a coded block is the original size (4 bytes, little-endian)
 * followed by the zlib data. Negative results mean failure.
 */
#include <zlib.h>

int GetEncoderWorkSize(const unsigned char *src, int src_size)
{
    (void)src;
    return src_size < 0 ? -1 : 4 + (int)compressBound((uLong)src_size);
}

int CodecEncode(const unsigned char *src, int src_size, unsigned char *dst, int dst_size)
{
    uLongf out = dst_size - 4;
    if (src_size < 0 || dst_size < 4 || compress(dst + 4, &out, src, (uLong)src_size) != Z_OK)
        return -1;
    for (int i = 0; i < 4; i++) dst[i] = (unsigned char)(src_size >> (8 * i));
    return 4 + (int)out;
}

int GetDecoderWorkSize(const unsigned char *src, int src_size)
{
    if (src_size < 4) return -1;
    return src[0] | (src[1] << 8) | (src[2] << 16) | (src[3] << 24);
}

int CodecDecode(const unsigned char *src, int src_size, unsigned char *work, int work_size)
{
    uLongf out = (uLongf)work_size;
    if (src_size < 4 || work_size < 0 || uncompress(work, &out, src + 4, (uLong)(src_size - 4)) != Z_OK)
        return -1;
    return (int)out;
}
