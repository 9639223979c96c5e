/*
 * Reads and writes DrillData arrays as raw memory images: records are stored back to back with no
 * header, byte for byte as the struct lies in memory, and the record count on reading is the
 * stream length divided by the struct size. Each Save and Load pins the managed array and wraps it
 * in an UnmanagedMemoryStream, so Stream.CopyTo moves the bytes directly. LoadParamArray reads the
 * same format into a flat int array, and FromJsonFile builds records from a JSON list instead.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace DaldeZo.Core;

public class DrillDataTool
{
    public static void Save(DrillData[] array, string filePath)
    {
        using (var stream = File.Create(filePath))
        {
            Save(array, stream);
        }
    }

    /// <summary>
    /// The pinned array is exposed as a stream of sizeof(DrillData) times its length, so the file
    /// mirrors the struct's in-memory layout and can only be read back with that same layout.
    /// </summary>
    public static unsafe void Save(DrillData[] array, Stream streamToWrite)
    {
        var memory = new Memory<DrillData>(array);
        using var handle = memory.Pin();
        using (var unmanagedMemoryStream =
               new UnmanagedMemoryStream((byte*)handle.Pointer, sizeof(DrillData) * array.Length))
        {
            unmanagedMemoryStream.CopyTo(streamToWrite);
        }
    }

    public static DrillData[] Load(string filePath)
    {
        using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            return Load(stream, stream.Length);
        }
    }

    /// <summary>
    /// The length is passed separately, so the source stream does not need to support seeking.
    /// </summary>
    public static unsafe DrillData[] Load(Stream fs, long length)
    {
        // The count rounds down: if sizeof(DrillData) were 16, a 50-byte stream would give 3
        // records.
        var num = (int)(length / sizeof(DrillData));
        var array = new DrillData[num];
        var memory = new Memory<DrillData>(array);
        using var handle = memory.Pin();
        // The target holds exactly num records; as in LoadParamArray, bytes beyond the last whole
        // record do not fit.
        using (var unmanagedMemoryStream =
               new UnmanagedMemoryStream((byte*)handle.Pointer, 0L, sizeof(DrillData) * num, FileAccess.Write))
        {
            fs.CopyTo(unmanagedMemoryStream);
            return array;
        }
    }

    public static int[] LoadParamArray(string filePath, out int count)
    {
        using (var input = File.OpenRead(filePath))
            return LoadParamArray(input, input.Length, out count);
    }

    public static unsafe int[] LoadParamArray(Stream stream, long length, out int count)
    {
        count = (int)(length / sizeof(DrillData));
        // The array holds sizeof(DrillData)/4 ints per record, so with a 16-byte struct and 3
        // records it has 12 ints; count is returned so callers can step through it record by
        // record.
        var array = new int[sizeof(DrillData) / 4 * count];
        var memory = array.AsMemory();
        using var handle = memory.Pin();
        // Capacity is the rounded record count, not the full stream length, so a trailing partial
        // record makes the copy throw.
        using var unmanagedMemoryStream =
            new UnmanagedMemoryStream((byte*)handle.Pointer, 0L, (long)sizeof(DrillData) * count, FileAccess.Write);
        stream.CopyTo(unmanagedMemoryStream);
        return array;
    }

    /// <summary>
    /// Width becomes the radius, and the centre is rounded to whole pixels: Center (10.4, 7.6) with
    /// Width 3.5 gives CenterX 10, CenterY 8, Radius 4. A JSON null gives an empty array.
    /// </summary>
    public static DrillData[] FromJsonFile(string filePath)
    {
        var json = File.ReadAllText(filePath);

        // 反序列化 JSON 数据
        var list = JsonConvert.DeserializeObject<List<Drill>>(json);

        if (list == null) return Array.Empty<DrillData>();
        return list.Select(d => new DrillData
        {
            HoleType = (OdbLayerType)d.LayerType,
            CenterX = (int)Math.Round(d.Center.X),
            CenterY = (int)Math.Round(d.Center.Y),
            Radius = (int)Math.Round(d.Width),
        }).ToArray();
    }

    /// <summary>
    /// Shape of one JSON entry, matched by property name; LayerType is cast directly to
    /// OdbLayerType.
    /// </summary>
    private struct Drill
    {
        public float Width { get; set; }
        public float Height { get; set; }
        public float Angle { get; set; }
        public int LayerColorIndex { get; set; }
        public PointF Center { get; set; }
        public int LayerType { get; set; }
    }
}
