/*
 * Builds the spoken detail for a selected skill by merging its label, stripped of any status
 * section prefix, with its description.
 */
namespace LegendOfMortalAccessibilityMod;

internal static class StatusSkillText
{
    public static string Detail(string skillLabel, string description)
    {
        skillLabel = StatusAnnouncementText.Item(skillLabel);
        description = AccessibleText.Clean(description);
        if (skillLabel.Length == 0)
        {
            return description;
        }

        // With nothing extra to say, the label is followed by "已选择" so the announcement still
        // confirms the choice.
        if (description.Length == 0 || description == skillLabel)
        {
            return skillLabel + "，已选择";
        }

        return JoinDistinct(skillLabel, description);
    }

    private static string JoinDistinct(string first, string second)
    {
        first = AccessibleText.Clean(first);
        second = AccessibleText.Clean(second);
        if (first.Length == 0)
        {
            return second;
        }

        if (second.Length == 0 || second == first)
        {
            return first;
        }

        return first + "，" + second;
    }
}
