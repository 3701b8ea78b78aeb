using System;
using LiteNetLib.Utils;
using UnityEngine;

/// <summary>
/// Network utils class
/// </summary>
public static class NetworkUtils
{
    /// <summary>
    /// Coordinate units per meter.
    /// </summary>
    const int UnitsPerMeter = 1024;

    /// <summary>
    /// Multiplies by 1024 (units per a meter) and rounds to the nearest integer.
    /// </summary>
    public static int Quantize(float v)
    {
        return (int)Math.Floor(v * UnitsPerMeter + 0.5f);
    }

    /// <summary>
    /// Divides by 1024 (units per a meter).
    /// </summary>
    public static float UnQuantize(int v)
    {
        return v * 1.0f / UnitsPerMeter;
    }

    /// <summary>
    /// Quantizes the components of a vector.
    /// </summary>
    public static void Quantize(ref this Vector2 vec)
    {
        vec.x = UnQuantize(Quantize(vec.x));
        vec.y = UnQuantize(Quantize(vec.y));
    }

    /// <summary>
    /// Quantizes the components of a vector.
    /// </summary>
    public static void Quantize(ref this Vector3 vec)
    {
        vec.x = UnQuantize(Quantize(vec.x));
        vec.y = UnQuantize(Quantize(vec.y));
        vec.z = UnQuantize(Quantize(vec.z));
    }

    /// <summary>
    /// Puts a quantized float.
    /// </summary>
    public static void PutQuantized(this NetDataWriter writer, float v)
    {
        writer.Put(Quantize(v));
    }

    /// <summary>
    /// Puts a quantized Vector2
    /// </summary>
    public static void PutQuantized(this NetDataWriter writer, Vector2 vector)
    {
        writer.Put(Quantize(vector.x));
        writer.Put(Quantize(vector.y));
    }

    /// <summary>
    /// Puts a quantized Vector3
    /// </summary>
    public static void PutQuantized(this NetDataWriter writer, Vector3 vector)
    {
        writer.Put(Quantize(vector.x));
        writer.Put(Quantize(vector.y));
        writer.Put(Quantize(vector.z));
    }

    /// <summary>
    /// Put a Vector2
    /// </summary>
    public static void Put(this NetDataWriter writer, Vector2 vector)
    {
        writer.Put(vector.x);
        writer.Put(vector.y);
    }

    /// <summary>
    /// Put a Vector3
    /// </summary>
    public static void Put(this NetDataWriter writer, Vector3 vector)
    {
        writer.Put(vector.x);
        writer.Put(vector.y);
        writer.Put(vector.z);
    }

    /// <summary>
    /// Put a Quaternion
    /// </summary>
    public static void Put(this NetDataWriter writer, Quaternion quaternion)
    {
        writer.Put(quaternion.x);
        writer.Put(quaternion.y);
        writer.Put(quaternion.z);
        writer.Put(quaternion.w);
    }

    /// <summary>
    /// Put a normalized float - useful for numbers from -1 to 1 for example colliders or colors
    /// </summary>
    public static void PutNormalized(this NetDataWriter writer, float value)
    {
        value = Mathf.Clamp(value, -1f, 1f);
        writer.Put((ushort)((value + 1f) * 32767.5f));
    }

    /// <summary>
    /// Put a normalized Vector2
    /// </summary>
    public static void PutNormalized(this NetDataWriter writer, Vector2 vector)
    {
        writer.PutNormalized(vector.x);
        writer.PutNormalized(vector.y);
    }

    /// <summary>
    /// Put a normalized Vector3
    /// </summary>
    public static void PutNormalized(this NetDataWriter writer, Vector3 vector)
    {
        writer.PutNormalized(vector.x);
        writer.PutNormalized(vector.y);
        writer.PutNormalized(vector.z);
    }

    /// <summary>
    /// Put a normalized Quaternion
    /// </summary>
    public static void PutNormalized(this NetDataWriter writer, Quaternion quaternion)
    {
        writer.PutNormalized(quaternion.x);
        writer.PutNormalized(quaternion.y);
        writer.PutNormalized(quaternion.z);
        writer.PutNormalized(quaternion.w);
    }

    /// <summary>
    /// Put a compressed Vector3 as its magnitude followed by its normalized direction.
    /// Due to normalization it loses precison.
    /// </summary>
    public static void PutCompressed(this NetDataWriter writer, Vector3 vector)
    {
        var magnitude = vector.magnitude;
        writer.Put(magnitude);
        writer.PutNormalized(vector.x / magnitude);
        writer.PutNormalized(vector.y / magnitude);
        writer.PutNormalized(vector.z / magnitude);
    }

    /// <summary>
    /// Put the RGB components of a Color as a compressed vector
    /// </summary>
    public static void PutColorRGB(this NetDataWriter writer, Color c)
    {
        writer.PutCompressed(new Vector3(c.r, c.g, c.b));
    }

    /// <summary>
    /// Put a Color as 32bit uint (Inefficient compared to compressed values. Useful for things like Textures that are most often edited with 32bit color precision)
    /// </summary>
    public static void PutColor32(this NetDataWriter writer, Color c)
    {
        uint encoded = 0;
        encoded |= (uint)Math.Max(0, Math.Min((int)(c.r * byte.MaxValue), byte.MaxValue)) & 0xFF;
        encoded |= ((uint)Math.Max(0, Math.Min((int)(c.g * byte.MaxValue), byte.MaxValue)) & 0xFF) << 8;
        encoded |= ((uint)Math.Max(0, Math.Min((int)(c.b * byte.MaxValue), byte.MaxValue)) & 0xFF) << 16;
        encoded |= ((uint)Math.Max(0, Math.Min((int)(c.a * byte.MaxValue), byte.MaxValue)) & 0xFF) << 24;

        writer.Put(encoded);
    }

    /// <summary>
    /// Packs a float to a byte from 0.0f-maxValue
    /// </summary>
    public static byte PackFloatToByte(float value, float maxValue)
    {
        return (byte)((Mathf.Clamp01(value / maxValue)) * byte.MaxValue);
    }

    /// <summary>
    /// Unpacks a float from 0 to maxValue from a byte
    /// </summary>
    public static float UnpackFloatFromByte(byte value, float maxValue)
    {
        return maxValue * value / byte.MaxValue;
    }

    /// <summary>
    /// Read a quantized float.
    /// </summary>
    public static float GetQuantizedFloat(this NetDataReader reader)
    {
        return UnQuantize(reader.GetInt());
    }

    /// <summary>
    /// Get a quantized Vector2
    /// </summary>
    public static Vector2 GetQuantizedVector2(this NetDataReader reader)
    {
        return new Vector2(UnQuantize(reader.GetInt()), UnQuantize(reader.GetInt()));
    }

    /// <summary>
    /// Get a Vector2
    /// </summary>
    public static Vector2 GetVector2(this NetDataReader reader)
    {
        return new Vector2(reader.GetFloat(), reader.GetFloat());
    }

    /// <summary>
    /// Get a Vector3
    /// </summary>
    public static Vector3 GetVector3(this NetDataReader reader)
    {
        return new Vector3(reader.GetFloat(), reader.GetFloat(), reader.GetFloat());
    }

    /// <summary>
    /// Get a Quaternion
    /// </summary>
    public static Quaternion GetQuaternion(this NetDataReader reader)
    {
        return new Quaternion(reader.GetFloat(), reader.GetFloat(), reader.GetFloat(), reader.GetFloat());
    }

    /// <summary>
    /// Get a normalized float
    /// </summary>
    public static float GetNormalizedFloat(this NetDataReader reader)
    {
        return reader.GetUShort() / 32767.5f - 1f;
    }

    /// <summary>
    /// Get a normalized Vector2
    /// </summary>
    public static Vector2 GetNormalizedVector2(this NetDataReader reader)
    {
        return new Vector2(reader.GetNormalizedFloat(), reader.GetNormalizedFloat()).normalized;
    }

    /// <summary>
    /// Get a normalized Vector3
    /// </summary>
    public static Vector3 GetNormalizedVector3(this NetDataReader reader)
    {
        return new Vector3(reader.GetNormalizedFloat(), reader.GetNormalizedFloat(), reader.GetNormalizedFloat()).normalized;
    }

    /// <summary>
    /// Get a normalized Quaternion
    /// </summary>
    public static Quaternion GetNormalizedQuaternion(this NetDataReader reader)
    {
        return new Quaternion(reader.GetNormalizedFloat(), reader.GetNormalizedFloat(), reader.GetNormalizedFloat(), reader.GetNormalizedFloat()).normalized;
    }

    /// <summary>
    /// Get a normalized and compressed Vector3
    /// </summary>
    public static Vector3 GetCompressedVector3(this NetDataReader reader)
    {
        var magnitude = reader.GetFloat();
        return reader.GetNormalizedVector3() * magnitude;
    }

    /// <summary>
    /// Get a Color as 32bit uint
    /// </summary>
    public static Color GetColor32(this NetDataReader reader)
    {
        var encoded = reader.GetUInt();
        return new Color((encoded & 0xFF) / (float)byte.MaxValue, ((encoded >> 8) & 0xFF) / (float)byte.MaxValue, ((encoded >> 16) & 0xFF) / (float)byte.MaxValue, ((encoded >> 24) & 0xFF) / (float)byte.MaxValue);
    }

    /// <summary>
    /// Get a Color from compressed RGB components
    /// </summary>
    public static Color GetColorRGB(this NetDataReader reader)
    {
        var rgb = reader.GetCompressedVector3();
        return new Color(rgb.x, rgb.y, rgb.z);
    }

    /// <summary>
    /// Puts an integer with variable bit-encoding.
    /// </summary>
    public static void PutBits(this NetDataWriter writer, uint bits)
    {
        if (bits <= 127u)
        {
            writer.Put((byte)bits);
        }
        else if (bits <= 16383u)
        {
            writer.Put((byte)((bits & 127u) | 128u));
            writer.Put((byte)((bits >> 7) & 127u));
        }
        else if (bits <= 2097151u)
        {
            writer.Put((byte)((bits & 127u) | 128u));
            writer.Put((byte)((bits >> 7 & 127u) | 128u));
            writer.Put((byte)(bits >> 14 & 127u));
        }
        else
        {
            while (bits > 127u)
            {
                writer.Put((byte)((bits & 127u) | 128u));
                bits >>= 7;
            }
            writer.Put((byte)bits);
        }
    }

    /// <summary>
    /// Gets an integer with variable bit-encoding.
    /// </summary>
    public static uint GetBits(this NetDataReader reader)
    {
        var result = 0u;
        var shift = 0;
        byte b;
        do
        {
            b = reader.GetByte();
            result |= ((uint)b & 127u) << shift;
            shift += 7;
        }
        while ((b & 128) != 0);
        return result;
    }
}
