/*
 * Stand-in for the three colour functions of Shlwapi.dll that Common.cs calls. Hue, luminance and
 * saturation run from 0 to 240; a colour is a COLORREF, 0x00BBGGRR, whose top byte is ignored.
 */
#define HLSMAX 240

static int Clamp(int value, int max)
{
    return value < 0 ? 0 : value > max ? max : value;
}

void ColorRGBToHLS(int rgb, int *hue, int *lum, int *sat)
{
    int r = rgb & 0xFF, g = (rgb >> 8) & 0xFF, b = (rgb >> 16) & 0xFF;
    int max = r > g ? (r > b ? r : b) : (g > b ? g : b);
    int min = r < g ? (r < b ? r : b) : (g < b ? g : b);
    int sum = max + min, delta = max - min;
    double h;

    *lum = (sum * HLSMAX + 255) / 510;
    if (delta == 0) {
        *hue = *sat = 0;
        return;
    }
    /* Saturation is the spread over the sum, or over what the sum lacks of white. */
    *sat = (delta * HLSMAX + delta / 2) / (*lum <= HLSMAX / 2 ? sum : 510 - sum);
    /* Hue in sixths of the circle: red at 0, green at 2, blue at 4. */
    if (r == max)
        h = (double) (g - b) / delta;
    else if (g == max)
        h = 2 + (double) (b - r) / delta;
    else
        h = 4 + (double) (r - g) / delta;
    *hue = ((int) (h * HLSMAX / 6 + HLSMAX + 0.5)) % HLSMAX;
}

/* One channel from the two levels p and q and the hue, in 240ths, shifted for that channel. */
static int Channel(double p, double q, int hue)
{
    double t = ((hue % HLSMAX) + HLSMAX) % HLSMAX;
    double v;
    if (t < HLSMAX / 6)
        v = p + (q - p) * t / (HLSMAX / 6);
    else if (t < HLSMAX / 2)
        v = q;
    else if (t < HLSMAX * 2 / 3)
        v = p + (q - p) * (HLSMAX * 2 / 3 - t) / (HLSMAX / 6);
    else
        v = p;
    return Clamp((int) (v * 255 + 0.5), 255);
}

int ColorHLSToRGB(short hue, short lum, short sat)
{
    double l = Clamp(lum, HLSMAX) / (double) HLSMAX, s = Clamp(sat, HLSMAX) / (double) HLSMAX;
    double q = l <= 0.5 ? l * (1 + s) : l + s - l * s, p = 2 * l - q;

    return Channel(p, q, hue + HLSMAX / 3) | (Channel(p, q, hue) << 8) | (Channel(p, q, hue - HLSMAX / 3) << 16);
}

/*
 * With scale set, n in tenths of a percent moves the luminance that share of the way towards white
 * (n > 0) or black (n < 0); without it, n is added on the 0..1000 scale.
 */
int ColorAdjustLuma(int rgb, int n, int scale)
{
    int hue, lum, sat;

    ColorRGBToHLS(rgb, &hue, &lum, &sat);
    if (!scale)
        lum += n * HLSMAX / 1000;
    else if (n > 0)
        lum += (HLSMAX - lum) * n / 1000;
    else
        lum += lum * n / 1000;
    return ColorHLSToRGB((short) hue, (short) Clamp(lum, HLSMAX), (short) sat);
}
