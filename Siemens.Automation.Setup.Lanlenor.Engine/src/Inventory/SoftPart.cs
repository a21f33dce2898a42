using System;
using System.Collections.Generic;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Inventory
{
    /// <summary>
    /// A node of the installed software's structure (setup unit, product, edition): knows the parts it uses
    /// (children) and the parts that use it (parents, i.e. its clients).
    /// </summary>
    public class SoftPart
    {
        #region private members
        /// <summary>
        /// Both maps are keyed by UniqueId without regard to case. Linking a second part with the
        /// same id replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<string, SoftPart> m_ParentParts = new Dictionary<string, SoftPart>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, SoftPart> m_ChildParts = new Dictionary<string, SoftPart>(StringComparer.OrdinalIgnoreCase);
        #endregion

        #region constructor

        /// <summary>
        /// Creates a part.
        /// </summary>
        public SoftPart(SoftPartType partType, string editionMain, string name)
        {
            PartType = partType;
            EditionMain = editionMain ?? string.Empty;
            Name = name ?? string.Empty;
            // GetUniqueId maps null to empty just as the two lines above do, so the id always
            // agrees with EditionMain and Name.
            UniqueId = GetUniqueId(partType, editionMain, name);
        }

        #endregion

        #region public properties

        /// <summary>The kind of part.</summary>
        public SoftPartType PartType { get; private set; }

        /// <summary>The edition main the part belongs to (empty for global parts).</summary>
        public string EditionMain { get; private set; }

        /// <summary>The part's name (setup unit name or product code).</summary>
        public string Name { get; private set; }

        /// <summary>The id of the part, see <see cref="GetUniqueId"/>.</summary>
        public string UniqueId { get; private set; }

        /// <summary>The parts that use this part (its clients), by unique id.</summary>
        public Dictionary<string, SoftPart> ParentParts
        {
            get { return m_ParentParts; }
        }

        /// <summary>The parts this part uses, by unique id.</summary>
        public Dictionary<string, SoftPart> ChildParts
        {
            get { return m_ChildParts; }
        }

        #endregion

        #region public methods

        /// <summary>
        /// The id of a part: type, edition main and name, e.g. "SEPA|TIAP13|STEP7".
        /// </summary>
        public static string GetUniqueId(SoftPartType partType, string editionMain, string name)
        {
            // For example, (SEPA, null, "STEP7") gives "SEPA||STEP7". The enum member's name is
            // part of the id.
            return string.Format("{0}|{1}|{2}", partType, editionMain ?? string.Empty, name ?? string.Empty);
        }

        /// <summary>
        /// Records that this part uses <paramref name="child"/>.
        /// </summary>
        public void AddChild(SoftPart child)
        {
            // Null and self-links are ignored. The link is written on both sides so ChildParts and
            // ParentParts stay mirrored, and repeating the call changes nothing.
            if (child != null && !ReferenceEquals(child, this))
            {
                m_ChildParts[child.UniqueId] = child;
                child.m_ParentParts[UniqueId] = this;
            }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return UniqueId;
        }

        #endregion
    }
}
