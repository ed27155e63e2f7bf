using System.ComponentModel.DataAnnotations;

namespace data.fiscal.io
{
    /// <summary>
    /// A satisfaction survey (NPS) of the vendor's marketing service addressed to an installation,
    /// kept in the NpsSurvey table. NpsAnswerDate stays empty until the user answers.
    /// </summary>
    public class NpsSurvey
    {
        [Key]
        public string NpsId { get; set; }
        public string InstallId { get; set; }
        public string NpsQuestion { get; set; }
        /// <summary>First and last day it may be asked (yyyy-MM-dd), open when empty.</summary>
        public string NpsBeginDate { get; set; }
        public string NpsEndDate { get; set; }
        public string NpsAnswerDate { get; set; }
        public string NpsScore { get; set; }
        public string NpsComment { get; set; }
    }
}
