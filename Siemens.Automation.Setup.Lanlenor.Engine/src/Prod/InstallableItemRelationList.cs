/*
 * Named collection holding the relations that link an item to its parts.
 */
namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    public class InstallableItemRelationList : Core.NamedElements<InstallableItemRelation> { }

}
