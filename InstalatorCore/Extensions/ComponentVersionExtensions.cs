/*
 * Extension methods over catalogue versions, matched by Id: one finds the product that holds a
 * version, the other collects every version it needs.
 */
using InstalatorCore.Components;
using System.Collections.Generic;
using System.Linq;

namespace InstalatorCore.Extensions
{
    public static class ComponentVersionExtensions
    {
        /// <summary>
        /// The product that holds the version.
        /// </summary>
        public static Component ConvertToComponent(this ComponentVersion componentVersion, IEnumerable<Component> allComponents)
        {
            // Null when no product holds a version with this Id; if several do, the first one
            // wins.
            return allComponents.FirstOrDefault(p => p.ComponentVersion.Any(v => v.Id == componentVersion.Id));
        }

        /// <summary>
        /// Every version that the version needs, directly or through others, each once and without
        /// the version itself.
        /// </summary>
        public static IEnumerable<ComponentVersion> GetAllDependencies(this ComponentVersion componentVersion, List<ComponentVersion> componentVersionTable)
        {
            var result = new List<ComponentVersion>();
            // Breadth-first walk: each version added to the result is queued once, so its own
            // Depends are followed in turn.
            var pending = new Queue<ComponentVersion>();
            pending.Enqueue(componentVersion);

            while (pending.Count > 0)
            {
                foreach (var depends in pending.Dequeue().Depends.Where(p => p != null))
                {
                    var dependency = componentVersionTable.FirstOrDefault(p => p.Id == depends.DependencyId);
                    // A DependencyId missing from the table is skipped. The start version is never
                    // added: if A needs B and B needs A, the result for A is [B].
                    if (dependency != null && dependency.Id != componentVersion.Id && result.All(p => p.Id != dependency.Id))
                    {
                        result.Add(dependency);
                        pending.Enqueue(dependency);
                    }
                }
            }

            return result;
        }
    }
}
