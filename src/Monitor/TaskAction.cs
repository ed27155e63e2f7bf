/*
 * Holds one task row keyed by Action, DocType, DocKey and Channel together, with twelve further
 * fields, all strings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Monitor
{
    public class TaskAction
    {
        /// <summary>
        /// Two rows collide only when all four key parts match. The same Action, DocType and DocKey
        /// under two Channel values gives two rows. Filial is outside the key and does not keep
        /// rows apart.
        /// </summary>
        [Key, Column(Order = 0)]
        public string Action { get; set; }
        [Key, Column(Order = 1)]
        public string DocType { get; set; }
        [Key, Column(Order = 2)]
        public string DocKey { get; set; }
        [Key, Column(Order = 3)]
        public string Channel { get; set; }
        public string Counter { get; set; }
        public string LastRun { get; set; }
        public string NextRun { get; set; }
        public string NextAction { get; set; }
        public string Message { get; set; }
        public string Running { get; set; }
        public string Times { get; set; }
        public string Finished { get; set; }
        public string Frequency { get; set; }
        public string SystemAct { get; set; }
        public string Filial { get; set; }
        public string StartPosit { get; set; }
    }
}
