using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Compares a runtime value, currently only the app version, against Value as dot-separated
/// integers in order: the first part that differs decides, and a missing part counts as 0.
/// </summary>
[Serializable]
public class Condition
{
    public string ConditionType;
    public string ValueType;
    public string Value;

    public bool Validate()
    {
        // An unknown ValueType gives an empty string, and int.Parse on it throws. Non-numeric
        // parts throw as well.
        var conditionOperands = GetValueByType().Split('.').Select(int.Parse).ToArray();
        var configOperands = Value.Split('.').Select(int.Parse).ToArray();

        // The first differing part decides; when all parts are equal, the last one is checked.
        var partsCount = Math.Max(conditionOperands.Length, configOperands.Length);
        for (int i = 0; i < partsCount; i++)
        {
            var conditionOperand = i < conditionOperands.Length ? conditionOperands[i] : 0;
            var configOperand = i < configOperands.Length ? configOperands[i] : 0;
            if (conditionOperand != configOperand || i == partsCount - 1)
            {
                return CheckCondition(conditionOperand, configOperand, GetChangedConditionSymbol(i, partsCount - 1));
            }
        }

        return true;
    }

    private string GetValueByType()
    {
        switch (ValueType)
        {
            case "application_version":
                return Application.version;
        }

        return string.Empty;
    }
    
    /// <summary>
    /// Every part except the last loosens &lt; and &gt; to &lt;= and &gt;=; Validate checks such a
    /// part only when it differs, where both read the same. For "&gt; 1.2", version 1.3 passes 3&gt;2.
    /// </summary>
    private string GetChangedConditionSymbol(int partIndex, int lastPartIndex)
    {
        if (partIndex < lastPartIndex)
        {
            if (ConditionType == "<" || ConditionType == ">")
            {
                return $"{ConditionType}=";
            }
        }
        
        return ConditionType;
    }

    /// <summary>
    /// An unknown symbol always fails.
    /// </summary>
    private bool CheckCondition(int firstOperand, int secondOperand, string conditionSymbol)
    {
        switch (conditionSymbol)
        {
            case "=": return firstOperand == secondOperand;
            case "!=": return firstOperand != secondOperand;
            case "<": return firstOperand < secondOperand;
            case "<=": return firstOperand <= secondOperand;
            case ">": return firstOperand > secondOperand;
            case ">=": return firstOperand >= secondOperand;
        }

        return false;
    }
}
