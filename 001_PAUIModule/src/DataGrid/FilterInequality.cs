/*
 * Maps a filter condition to the comparison symbol shown beside a value. ValueLeft says which side
 * of the operator the value sits on, so the conditions that have a direction give mirrored
 * symbols.
 */
namespace PAUIModule.DataGrid
{
    public class FilterInequality
    {
        public FilterInequality(enFilterCondition condition, bool valLeft)
        {
            Condition = condition;
            ValueLeft = valLeft;
        }
        public enFilterCondition Condition { get; private set; }
        public bool ValueLeft { get; private set; }
        public string Inequality
        {
            get
            {
                switch (Condition)
                {
                    case enFilterCondition.EqualString:
                    case enFilterCondition.EqualNum:
                        return "=";
                    case enFilterCondition.NotEqual:
                        return "≠";

                    // Example: Over gives ">" when ValueLeft is true and "<" when it is false.
                    // Under and LessThan mirror Over and MoreThan.
                    case enFilterCondition.Over:
                        if (ValueLeft)
                            return ">";
                        else
                            return "<";

                    case enFilterCondition.MoreThan:
                        if (ValueLeft)
                            return "≧";
                        else
                            return "≦";

                    case enFilterCondition.Under:
                        if (ValueLeft)
                            return "<";
                        else
                            return ">";

                    case enFilterCondition.LessThan:
                        if (ValueLeft)
                            return "≦";
                        else
                            return "≧";
                    case enFilterCondition.Include:
                        return "Include";
                    case enFilterCondition.NotInclude:
                        return "NotInclude";
                    // None and any condition not listed above give a single space.
                    case enFilterCondition.None:
                    default:
                        return " ";
                }
            }
        }
    }
}
