using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DaldeZo.Common.Dto;
using DaldeZo.Core.Services;
using DaldeZo.Core.Services.AiFilter;
using SysaLix.Imaging;
using SysaLix.Service;
using Xunit;
using Point = System.Drawing.Point;

namespace Tests.Core
{
    /// <summary>
    /// Writes a small ONNX model of the shape YoloScorer reads: input "images" [1,3,64,64], output
    /// "output" [1,3] = the mean of each colour plane (GlobalAveragePool, Flatten), class names in
    /// the "names" metadata. A plain red cut scores "red" e^1/(e^1+2) = 0.58, a grey one 1/3 each.
    /// </summary>
    internal static class ColourMeanModel
    {
        public static string Write()
        {
            var path = Path.Combine(Path.GetTempPath(), "colour-mean-" + Guid.NewGuid().ToString("N") + ".onnx");
            // ValueInfoProto: name, type (TypeProto.tensor_type: elem_type float, shape of dim_values).
            byte[] Tensor(string name, params long[] dims) => Msg(Str(1, name), Msg(2, Msg(1, Msg(Int(1, 1),
                Msg(2, Msg(dims.Select(d => Msg(1, Int(1, d))).ToArray()))))));
            // NodeProto: input, output, name, op_type.
            byte[] Node(string op, string input, string output) => Msg(Str(1, input), Str(2, output), Str(3, op), Str(4, op));
            var graph = Msg(
                Msg(1, Node("GlobalAveragePool", "images", "mean")), Msg(1, Node("Flatten", "mean", "output")),
                Str(2, "colour-mean"), Msg(11, Tensor("images", 1, 3, 64, 64)), Msg(12, Tensor("output", 1, 3)));
            // ModelProto: ir_version, opset_import, graph, metadata_props.
            File.WriteAllBytes(path, Msg(Int(1, 7), Msg(8, Msg(Str(1, ""), Int(2, 13))), Msg(7, graph),
                Msg(14, Msg(Str(1, "names"), Str(2, "{\"0\": \"red\", \"1\": \"green\", \"2\": \"blue\"}")))));
            return path;
        }

        // Protocol buffers: a field is its number and wire type, then a varint or a length and bytes.
        private static byte[] Varint(ulong v)
        {
            var b = new List<byte>();
            for (; v >= 0x80; v >>= 7) b.Add((byte)(v | 0x80));
            b.Add((byte)v);
            return b.ToArray();
        }

        private static byte[] Int(int field, long v) => Varint((ulong)field << 3).Concat(Varint((ulong)v)).ToArray();
        private static byte[] Str(int field, string s) => Msg(field, Encoding.UTF8.GetBytes(s));
        private static byte[] Msg(int field, byte[] body) => Varint((ulong)field << 3 | 2).Concat(Varint((ulong)body.Length)).Concat(body).ToArray();
        private static byte[] Msg(params byte[][] fields) => fields.SelectMany(f => f).ToArray();
    }

    public class AiFilterTests
    {
        private static HostedService Filter(string modelFile)
        {
            var service = new HostedService("AI假点过滤");
            var config = (AiFilterConfig)((IConfigurable)service.Item.ServiceInstance).GetConfigData();
            config.Enabled = true;
            config.ModelFilePath = modelFile;
            config.TestScore = 0.5f;
            return service;
        }

        [Fact]
        public void A_flaw_the_model_scores_at_or_above_the_test_score_is_ignored()
        {
            var service = Filter(ColourMeanModel.Write());
            Assert.True(service.Item.Start().Success);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => service.Item.Status == ServiceState.Working, 10000),
                    string.Join("\n", service.Messages.Select(m => m.Content)));
                var filter = (IFlawFilter)service.Item.ServiceInstance.GetInterface(typeof(IFlawFilter));

                // A block of 200x120 grey pixels with a red square at its top left.
                using (var block = new BitmapData(200, 120, PixelFormatInfo.BGR_8U, true))
                {
                    for (int y = 0; y < block.Height; y++)
                    {
                        var row = block.GetLine<BGR_8U>(y);
                        for (int x = 0; x < row.Length; x++)
                            row[x] = x < 100 && y < 100 ? new BGR_8U(0, 0, 255) : new BGR_8U(128, 128, 128);
                    }

                    string reason = null;
                    // The filter is ready just after it reports Working.
                    Assert.True(SpinWait.SpinUntil(() => filter.CanIgnore(new FlawItem { SamplePos = new PointF(50, 50) }, block, out _, out reason), 5000));
                    Assert.Equal("red", reason);
                    Assert.False(filter.CanIgnore(new FlawItem { SamplePos = new PointF(160, 60) }, block, out _, out reason));
                    Assert.Null(reason);
                    // The point form cuts the sample size (64) about the point, without resizing.
                    Assert.True(filter.CanIgnore(block, new Point(40, 40), out _, out reason));
                }
            }
            finally
            {
                service.Item.Stop();
            }
        }

        [Fact]
        public void Without_a_model_file_it_reports_its_error()
        {
            var service = Filter(null);
            Assert.True(service.Item.Start().Success);
            Assert.True(service.Reported("未配置模型文件", 5000));
            Assert.True(service.Ended(5000));
            var filter = (IFlawFilter)service.Item.ServiceInstance;
            using (var block = new BitmapData(64, 64, PixelFormatInfo.BGR_8U, true))
                Assert.False(filter.CanIgnore(block, new Point(32, 32), out _, out _));
        }
    }
}
