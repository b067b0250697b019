using System;
using System.Collections.Generic;
using System.Linq;
using TalveTia.Models;

namespace TalveTia.Utils
{
    static class MetaDataManager
    {
        /// <summary>
        /// Get a copy of the collected tags.
        /// </summary>
        public static List<string> Tags => new List<string>(_tags);
        private static readonly string[] _prepositions =
            { "di", "a", "da", "in", "con", "su", "per", "tra", "fra" };
        private static readonly string[] _conjunctions =
            { "e", "né", "ne", "se", "o", "ma", "anche" };
        
        
        private static List<string> _tags = new List<string>();
        
        /// <summary>
        /// Parse a text and collect unique tags.
        /// </summary>
        public static void CollectTagsFromText(string text)
        {
            if (text == null) return;
            // Text is lowercased and split on spaces and on . , ; and listed prepositions and
            // conjunctions are dropped. For example, "Vino e Pane." yields "vino" and "pane".
            var newTags = text.ToLower().Split(new[] { ' ', '.', ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Except(_prepositions).Except(_conjunctions);
            // Union keeps the existing order and drops duplicates.
            _tags = _tags.Union(newTags).ToList();
        }

        /// <summary>
        /// Get all tags available that matches with the input.
        /// </summary>
        /// <param name="text">Input.</param>
        public static List<string> GetMatchingTags(string text)
        {
            // Null input returns null, not an empty list.
            if (text == null) return null;
            var normalizedText = text.Trim().ToLower();
            // This is a substring match, so blank input matches every tag.
            return _tags.Where(tag => tag.Contains(normalizedText)).ToList();
        }
    }
}
