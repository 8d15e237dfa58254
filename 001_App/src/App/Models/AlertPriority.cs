/*
 * Two alert priorities, with Normal as the default zero value and High.
 */
namespace App.Models
{
    public enum AlertPriority
    {
        Normal,

        High
    }
}
