/*
 * Converts colours between Color32, a packed 32-bit ARGB integer, and hue/saturation/value floats
 * in 0..1. The packed form puts alpha in the top byte, then red, green and blue. The HSV helpers
 * ignore alpha: ToHSV drops it and FromHSV always returns an opaque colour.
 */
using UnityEngine;

public static class ColorUtil{
    public static uint ToUint( Color32 color ) {
        // Example: Color32(255, 128, 0, 255) packs to 0xFFFF8000.
        return( (uint)color.a << 24 | (uint)color.r << 16 | (uint)color.g <<  8 | (uint)color.b <<  0 );
    }

    public static Color32 FromUint( uint color ) {
                return( new Color32( (byte)( color >> 16 ), (byte)( color >>  8 ), (byte)( color >>  0 ), (byte)( color >> 24 ) ) );
    }

    public static float[] ToHSV( Color32 color ) {
        float red   = (float)color.r / 255.0f;
        float green = (float)color.g / 255.0f;
        float blue  = (float)color.b / 255.0f;

        float min = Mathf.Min( new float[] { red, green, blue } );
        float max = Mathf.Max( new float[] { red, green, blue } );
        float delta = max - min;

        float h = 0.0f;
        float s = 0.0f;
        float v = max;

        if ( delta.Equals( 0.0f ) ) {
            return( new float[] { h, s, v } );
        }

        s = delta / max;

        // Each hue term measures how far its channel sits below the maximum; the difference of two
        // terms gives the offset within a sixth of the hue circle.
        float hueR = ( ( max - red ) / 6.0f + delta / 2.0f ) / delta;
        float hueG = ( ( max - green ) / 6.0f + delta / 2.0f ) / delta;
        float hueB = ( ( max - blue ) / 6.0f + delta / 2.0f ) / delta;

        if ( red.Equals( max ) ) {
            // Example: pure red gives hueB = hueG = 2/3, so h = 0; pure green lands in the next
            // branch with h = 1/3.
            h = hueB - hueG;
        }
        else if ( green.Equals( max ) ) {
            h = ( 1.0f / 3.0f ) + hueR - hueB;
        }
        else if ( blue.Equals( max ) ) {
            h = ( 2.0f / 3.0f ) + hueG - hueR;
        }

        // Keeps hue in 0..1 by wrapping one full turn.
        if ( h < 0 ) {
            ++h;
        }
        else if ( h > 1 ) {
            --h;
        }
        return( new float[] { h, s, v } );
    }

    public static Color32 FromHSV( float h, float s, float v ) {
        if ( s.Equals( 0.0f ) ) {
            byte channel = (byte)( v * 255.0f );
            return( new Color32( channel, channel, channel, 255 ) );
        }

        // Hue 1 is folded to 0; h becomes a sector index 0..5 plus a fraction. Hues outside 0..1
        // match no case below, leaving all three channels at v.
        h = h.Equals( 1.0f ) ? ( 0.0f ) : h * 6.0f;
        int hInt = (int)h;
        float hFrac = h - hInt;

        // p, q and t end up as red, green and blue. Example: h = 1/3, s = 1, v = 1 gives sector 2
        // with fraction 0, so p = 0, q = 1, t = 0, which is pure green.
        float p = v;
        float q = v;
        float t = v;

        switch ( hInt ) {
            case 0:
                q = v * ( 1.0f - s * ( 1.0f - hFrac ) );
                t = v * ( 1.0f - s );
                break;
            case 1:
                p = v * ( 1.0f - s * hFrac );
                t = v * ( 1.0f - s );
                break;
            case 2:
                p = v * ( 1.0f - s );
                t = v * ( 1.0f - s * ( 1.0f - hFrac ) );
                break;
            case 3:
                p = v * ( 1.0f - s );
                q = v * ( 1.0f - s * hFrac );
                break;
            case 4:
                p = v * ( 1.0f - s * ( 1.0f - hFrac ) );
                q = v * ( 1.0f - s );
                break;
            case 5:
                q = v * ( 1.0f - s );
                t = v * ( 1.0f - s * hFrac );
                break;
        }
        return( new Color32( (byte)( p * 255 ), (byte)( q * 255 ), (byte)( t * 255 ), 255 ) );
    }
    }
