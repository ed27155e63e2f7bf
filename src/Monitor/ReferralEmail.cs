/*
 * Keeps a Name, Type and Proposal under an Email, the sole key, so there is one row per address
 * text.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Monitor
{
    public class ReferralEmail
    {
        [Key]
        public string Email { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Proposal { get; set; }
    }
}
