using System;
using System.Collections.Generic;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Inventory
{
    /// <summary>
    /// Helpers on the machine inventory: the graph of installed parts and the order to remove them in.
    /// </summary>
    public static class InventoryHelper
    {
        #region public methods

        /// <summary>
        /// The last part of a registry or file path ("A\B\C" → "C"), or the empty string.
        /// </summary>
        public static string GetLastPartOfPath(string path)
        {
            // Null and empty input both give the empty string.
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            // Trailing separators are dropped first, so "A\B\" gives "B". A path made only of
            // separators trims to empty and gives the empty string.
            string trimmed = path.TrimEnd('\\', '/');
            int pos = trimmed.LastIndexOfAny(new[] { '\\', '/' });
            return pos < 0 ? trimmed : trimmed.Substring(pos + 1);
        }

        /// <summary>
        /// Builds the graph of installed parts from an inventory: setup units (SEPA), products (SEPRO) and bundles (SEBU),
        /// linked from each client to the parts it uses. The key is <see cref="SoftPart.UniqueId"/>.
        /// </summary>
        public static Dictionary<string, SoftPart> CreatePartsGraph(InventoryDS inventoryDs)
        {
            // Ids are compared ignoring case, so ids that differ only in case name one node.
            Dictionary<string, SoftPart> parts = new Dictionary<string, SoftPart>(StringComparer.OrdinalIgnoreCase);
            // Maps a ClientEntry value to the first setup unit that declares it. Later units with
            // the same entry are not added, and null or empty entries are skipped.
            Dictionary<string, SoftPart> unitsByClientEntry = new Dictionary<string, SoftPart>(StringComparer.OrdinalIgnoreCase);

            foreach (InventoryDS.SetupUnitRow row in inventoryDs.SetupUnit)
            {
                SoftPart unit = GetPart(parts, SoftPartType.SEPA, row.EditionMain, row.Name);
                string clientEntry = row.IsNull("ClientEntry") ? null : row.ClientEntry;
                if (!string.IsNullOrEmpty(clientEntry) && !unitsByClientEntry.ContainsKey(clientEntry))
                {
                    unitsByClientEntry.Add(clientEntry, unit);
                }
            }

            // Products are registered before the UnitClient loop so that a client entry can
            // resolve to a product. This loop also adds products that have no units.
            foreach (InventoryDS.ProductRow row in inventoryDs.Product)
            {
                GetPart(parts, SoftPartType.SEPRO, row.EditionMain, row.Name);
            }

            // a product uses its setup units
            foreach (InventoryDS.ProductUnitRow row in inventoryDs.ProductUnit)
            {
                SoftPart product = GetPart(parts, SoftPartType.SEPRO, row.EditionMain, row.Product);
                product.AddChild(GetPart(parts, SoftPartType.SEPA, row.SetupUnitEditionMain, row.SetupUnit));
            }

            // a client entry of a setup unit is another setup unit or a product
            foreach (InventoryDS.UnitClientRow row in inventoryDs.UnitClient)
            {
                // A client entry resolves first to a setup unit declaring it, then to a product of
                // the same edition main, then to a product of that name in any edition. If none
                // matches, a new setup unit part of that name is created. ClientEntry must not be
                // null here, because TryGetValue throws on a null key.
                SoftPart unit = GetPart(parts, SoftPartType.SEPA, row.SetupUnitEditionMain, row.SetupUnit);
                SoftPart client;
                if (!unitsByClientEntry.TryGetValue(row.ClientEntry, out client))
                {
                    string productId = SoftPart.GetUniqueId(SoftPartType.SEPRO, row.SetupUnitEditionMain, row.ClientEntry);
                    client = parts.ContainsKey(productId) ? parts[productId] : FindByName(parts, SoftPartType.SEPRO, row.ClientEntry);
                }
                if (client == null)
                {
                    client = GetPart(parts, SoftPartType.SEPA, row.SetupUnitEditionMain, row.ClientEntry);
                }
                client.AddChild(unit);
            }

            // a product with a main product depends on the main product
            foreach (InventoryDS.ProductProductRow row in inventoryDs.ProductProduct)
            {
                // The child product uses the main product, so the child comes before the main
                // product in the uninstall order.
                SoftPart child = GetPart(parts, SoftPartType.SEPRO, row.EditionName, row.ChildProduct);
                child.AddChild(GetPart(parts, SoftPartType.SEPRO, row.EditionName, row.MainProduct));
            }

            // a bundle holds its products
            foreach (InventoryDS.BundleProductRow row in inventoryDs.BundleProduct)
            {
                // Bundles are keyed with an empty edition main, so a bundle is identified by name
                // alone.
                SoftPart bundle = GetPart(parts, SoftPartType.SEBU, string.Empty, row.Bundle);
                bundle.AddChild(GetPart(parts, SoftPartType.SEPRO, row.EditionMain, row.Product));
            }

            return parts;
        }

        /// <summary>
        /// The unique ids of all installed parts in the order to remove them: every client comes before the parts it uses.
        /// </summary>
        public static List<string> GetUninstallOrder(InventoryDS inventoryDs)
        {
            Dictionary<string, SoftPart> parts = CreatePartsGraph(inventoryDs);
            // Counts, for each part, the parents not yet placed in the order. A part becomes ready
            // when its count reaches zero.
            Dictionary<string, int> openParents = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            Queue<SoftPart> ready = new Queue<SoftPart>();
            foreach (SoftPart part in parts.Values)
            {
                // Parts that nothing uses start the order. For example, if bundle B holds product
                // P and P uses units U1 and U2, the order is B, P, U1, U2.
                openParents[part.UniqueId] = part.ParentParts.Count;
                if (part.ParentParts.Count == 0)
                {
                    ready.Enqueue(part);
                }
            }

            List<string> order = new List<string>();
            while (order.Count < parts.Count)
            {
                if (ready.Count == 0)
                {
                    // a cycle: release the first part not yet placed
                    foreach (SoftPart part in parts.Values)
                    {
                        // When a cycle leaves no part ready, the first unplaced part in dictionary
                        // order is forced out. Setting its count to zero keeps its remaining
                        // parents from enqueuing it a second time.
                        if (openParents[part.UniqueId] > 0)
                        {
                            openParents[part.UniqueId] = 0;
                            ready.Enqueue(part);
                            break;
                        }
                    }
                }

                SoftPart next = ready.Dequeue();
                order.Add(next.UniqueId);
                foreach (SoftPart child in next.ChildParts.Values)
                {
                    // The > 0 check skips parts already released from a cycle, so no part is
                    // placed twice and the loop ends after parts.Count steps.
                    if (openParents[child.UniqueId] > 0 && --openParents[child.UniqueId] == 0)
                    {
                        ready.Enqueue(child);
                    }
                }
            }

            return order;
        }

        #endregion

        #region private methods

        private static SoftPart GetPart(Dictionary<string, SoftPart> parts, SoftPartType partType, string editionMain, string name)
        {
            string id = SoftPart.GetUniqueId(partType, editionMain, name);
            SoftPart part;
            // Any reference creates the part. A name that appears only in a link table therefore
            // still shows up in the graph and in the uninstall order.
            if (!parts.TryGetValue(id, out part))
            {
                part = new SoftPart(partType, editionMain, name);
                parts.Add(id, part);
            }
            return part;
        }

        private static SoftPart FindByName(Dictionary<string, SoftPart> parts, SoftPartType partType, string name)
        {
            // This is a linear scan that ignores the edition main, and the first match in
            // dictionary order wins.
            foreach (SoftPart part in parts.Values)
            {
                if (part.PartType == partType && string.Equals(part.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return part;
                }
            }
            return null;
        }

        #endregion
    }
}
