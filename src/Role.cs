using System.ComponentModel;

namespace AVIndexer
{
    /// <summary>
    /// The part a creator had in the creation; the descriptions are what the grid shows.
    /// </summary>
    public enum Role
    {
        [Description("Creatore")]
        Creator,
        [Description("Intervistato")]
        Interviewee,
        [Description("Intervistatore")]
        Interviewer,
        [Description("Produttore")]
        Producer,
    }
}
