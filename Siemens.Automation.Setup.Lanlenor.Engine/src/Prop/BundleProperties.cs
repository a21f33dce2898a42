namespace Siemens.Automation.Setup.Lanlenor.Engine.Prop
{
    /// <summary>
    /// The properties of the bundle being installed (ARPFOLDER, BUNDLETITLE, custom properties of LANLENOR.ini, ...),
    /// see <see cref="WellKnownBundleProperty"/>; properties not found here are looked up in the included (global) properties.
    /// </summary>
    public class BundleProperties : PropertyList
    {
        /// <summary>
        /// An empty list of bundle properties that includes <paramref name="globalProperties"/>.
        /// </summary>
        public BundleProperties(PropertyList globalProperties)
            : base(globalProperties)
        {
        }
    }
}
