/*
 * Contract for items that render themselves as a list of text lines.
 */
using System.Collections.Generic;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    public interface IHaveStringRepresentation
    {
        List<string> GetStringRepresentation();
    }
}
