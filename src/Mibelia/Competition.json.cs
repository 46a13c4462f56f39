using System;

namespace Mibelia
{
    /// <summary>
    /// Matches the Competition.json fields; the dates are read later with DateTime.Parse.
    /// </summary>
    [System.Serializable]
    public class CompetitionJSON
    {
        public string competitionName;
        public string competitionType;
        public string startDate;
        public string endDate;
        public string[] prizeListStrings;
    }
}
