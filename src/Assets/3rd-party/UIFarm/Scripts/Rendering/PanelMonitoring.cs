/*
 * Declares two enums: where a parameter's status comes from (UI component or MonoBehaviour) and
 * which UI control kinds a parameter can map to.
 */
using I2.Loc;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;
public enum ParameterStatusType
{
    UI_COMPONENT,
    MONOBEHAVIOUR
}
public enum ParameterUIComponentType
{
    INPUTFIELD,
    TEXT,
    DROPDOWN,
    TOGGLE,
    SWITCH,
    SLIDER,
    SLIDERBLOCK_Value,
    SLIDERBLOCK_Percentage,
    SLIDERBLOCK_V2
}
