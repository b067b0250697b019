// Stand-in for MixERP.Net.VCards: the VCard model the app fills, serialized by handing on to FolkerKinzel.VCards.
using System.Collections.Generic;
using FolkerKinzel.VCards;
using FolkerKinzel.VCards.Enums;
using MixERP.Net.VCards.Types;

namespace MixERP.Net.VCards.Types
{
    public enum VCardVersion { V2_1, V3, V4 }

    public enum ClassificationType { PUBLIC, PRIVATE, CONFIDENTIAL }
}

namespace MixERP.Net.VCards
{
    public class VCard
    {
        public VCardVersion Version { get; set; } = VCardVersion.V3;

        public string FormattedName { get; set; }

        public ClassificationType Classification { get; set; }

        public IEnumerable<string> Categories { get; set; }
    }
}

namespace MixERP.Net.VCards.Serializer
{
    public static class VCardSerializer
    {
        /// <summary>
        /// Only the name, categories and classification are written, through FolkerKinzel.VCards,
        /// whose text layout need not match MixERP.Net.VCards.
        /// </summary>
        public static string Serialize(this VCard vcard)
        {
            var builder = VCardBuilder.Create();
            if (vcard.FormattedName != null) builder.DisplayNames.Add(vcard.FormattedName);
            if (vcard.Categories != null) builder.Categories.Add(vcard.Categories);
            builder.Access.Set((Access)vcard.Classification);
            var version = vcard.Version == VCardVersion.V2_1 ? VCdVersion.V2_1 : vcard.Version == VCardVersion.V4 ? VCdVersion.V4_0 : VCdVersion.V3_0;
            return Vcf.AsString(new[] { builder.VCard }, version);
        }
    }
}
