namespace DaldeZo.Common.Protocols.C2S
{
    /// <summary>
    /// 板面结果: where the inspection result of one board side is and what it found.
    /// </summary>
    public class BoardResultInfo
    {
        public string Id { get; set; }
        public BoardSideStatus Status { get; set; }
        public int FlawCount { get; set; }
        public string ResultPath { get; set; }
    }
}
