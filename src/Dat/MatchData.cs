/*
 * Value type grouping a match's count, score, name, size, weight and total points, with a
 * score-recalculation flag.
 */
namespace DatScan
{
    struct MatchData
    {
        public int Count { get; set; }
        public double Score { get; set; }
        public string Name { get; set; }
        public int Size { get; set; }
        public int Weight { get; set; }
        public int TotalPoints { get; set; }
        public bool RecalculateScore { get; set; }
    }
}
