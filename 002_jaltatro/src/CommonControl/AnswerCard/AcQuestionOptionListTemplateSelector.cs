/*
 * Picks the item template for each answer-card question. AnswerCardQuestionEntity items of the
 * Fill type get FillQuestionTemplate, and every other question type gets ChooseQuestionTemplate.
 * Items of any other class fall back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using jaltatro.CommonControl.Question;
using jaltatro.Entity.AnswerCard;

namespace jaltatro.CommonControl.AnswerCard
{
    public class AcQuestionOptionListTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ChooseQuestionTemplate { get; set; }
        public DataTemplate FillQuestionTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is AnswerCardQuestionEntity)
            {
                AnswerCardQuestionEntity sub = item as AnswerCardQuestionEntity;
                if (sub.QuestionType == QuestionType.Fill)
                {
                    return FillQuestionTemplate;
                }
                else
                {
                    return ChooseQuestionTemplate;
                }
            }
            return base.SelectTemplate(item, container);
        }
    }
}
