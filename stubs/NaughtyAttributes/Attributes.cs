// Stands in for NaughtyAttributes: the inspector attributes the game's fields and methods carry. They only mark
// members for the editor; nothing reads them at run time.
using System;

namespace NaughtyAttributes
{
    public enum EButtonEnableMode { Always }
    /// <summary>
    /// Only And exists here; NaughtyAttributes also has Or.
    /// </summary>
    public enum EConditionOperator { And }
    public enum EColor { Red, Green }

    /// <summary>
    /// These constructors discard their arguments; the NaughtyAttributes classes keep them in
    /// properties that the library's editor drawers read.
    /// </summary>
    public class LabelAttribute : Attribute { public LabelAttribute(string label) { } }
    public class MinValueAttribute : Attribute { public MinValueAttribute(float minValue) { } }
    public class MaxValueAttribute : Attribute { public MaxValueAttribute(float maxValue) { } }
    public class MinMaxSliderAttribute : Attribute { public MinMaxSliderAttribute(float minValue, float maxValue) { } }
    public class AllowNestingAttribute : Attribute { }
    public class ReorderableListAttribute : Attribute { }
    public class ReadOnlyAttribute : Attribute { }
    public class ResizableTextAreaAttribute : Attribute { }
    public class SceneAttribute : Attribute { }
    public class EnableIfAttribute : Attribute { public EnableIfAttribute(string condition) { } }
    public class HideIfAttribute : Attribute { public HideIfAttribute(string condition) { } }
    public class RequiredAttribute : Attribute { public RequiredAttribute(string message = null) { } }
    public class ValidateInputAttribute : Attribute { public ValidateInputAttribute(string callbackName, string message = null) { } }
    public class ShowAssetPreviewAttribute : Attribute { public ShowAssetPreviewAttribute(int width = 64, int height = 64) { } }
    public class ProgressBarAttribute : Attribute { public ProgressBarAttribute(string name, string maxValueName, EColor color) { } }

    public class ShowIfAttribute : Attribute
    {
        public ShowIfAttribute(string condition) { }
        public ShowIfAttribute(EConditionOperator conditionOperator, params string[] conditions) { }
    }

    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute(string text = null, EButtonEnableMode enabledMode = EButtonEnableMode.Always) { }
    }
}
