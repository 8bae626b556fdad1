using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Compares a runtime value, currently only the app version, against Value part by part on
/// dot-separated integers.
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

        // Loops over the runtime parts, so a config value with fewer parts throws an index error.
        for (int i = 0; i < conditionOperands.Length; i++)
        {
            if (!CheckCondition(conditionOperands[i], configOperands[i], GetChangedConditionSymbol(i, conditionOperands.Length - 1)))
            {
                return false;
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
    /// Every part except the last loosens &lt; and &gt; to &lt;= and &gt;=. For "&gt; 1.2", version
    /// 1.3 passes 1&gt;=1 and then 3&gt;2.
    /// </summary>
    private string GetChangedConditionSymbol(int iteration, int iterationsCount)
    {
        if (iteration < iterationsCount)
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
    private bool CheckCondition(int firstOperator, int secondOperator, string conditionSymbol)
    {
        switch (conditionSymbol)
        {
            case "=": return firstOperator == secondOperator;
            case "!=": return firstOperator != secondOperator;
            case "<": return firstOperator < secondOperator;
            case "<=": return firstOperator <= secondOperator;
            case ">": return firstOperator > secondOperator;
            case ">=": return firstOperator >= secondOperator;
        }

        return false;
    }
}
