/*
 * Popup form that builds a block of new answer-card questions from the chosen type, count,
 * per-question score, option count and blank count, then hands it to OnInsertQuestionClick
 * subscribers. InitView fills the type combo box and selects single choice, and changing the type
 * shows the matching count panel. The TextChanged handlers reset bad count and score text to "1"
 * while the user types. BtnInsert_Click closes the popup, calls CreateNewQuestion to validate and
 * build the entities, and logs and reports any exception.
 */
using jaltatro.CommonControl.Question;
using jaltatro.CommonWindow;
using jaltatro.Entity.AnswerCard;
using jaltatro.Entity.Question;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace jaltatro.CommonControl.AnswerCard
{
    /// <summary>
    /// CreateWorkPopupMenu.xaml 的交互逻辑
    /// </summary>
    public partial class CreateWorkPopupMenu : Popup
    {
        public event OnInsertQuestionClickHandler OnInsertQuestionClick;

        log4net.ILog logger = log4net.LogManager.GetLogger("CreateWorkPopupMenu");
        /// <summary>
        /// Letters used as choice labels: option j gets the j-th letter, so eleven options is the
        /// most the Substring call in CreateNewQuestion can label.
        /// </summary>
        string optionHead = "ABCDEFGHIJK";
        //正则表达式
        Regex numReg = new Regex(@"^\d+$", RegexOptions.Compiled);
        /// <summary>
        /// Accepts whole numbers or numbers ending in '.', '.0' or '.5', so scores move in
        /// half-point steps. '2.' passes so the user can keep typing, while '2.25' is rejected.
        /// </summary>
        Regex doubleReg = new Regex(@"^\d+(\.|\.0|\.5){0,1}$", RegexOptions.Compiled);
        public CreateWorkPopupMenu()
        {
            InitializeComponent();
            // Keeps the popup open when the user clicks elsewhere, so here it is closed by the
            // insert and close buttons setting IsOpen.
            this.StaysOpen = true;
            InitView();
        }
        private void InitView()
        {
            List<QuestionTypeEntity> Source = new List<QuestionTypeEntity>();
            QuestionTypeEntity typeChoose = new QuestionTypeEntity()
            {
                QuestionType = QuestionType.Choose,
                TypeName = "单选题"
            };
            QuestionTypeEntity typeMulti = new QuestionTypeEntity()
            {
                QuestionType = QuestionType.MultiChoose,
                TypeName = "多选题"
            };
            QuestionTypeEntity typeJudge = new QuestionTypeEntity()
            {
                QuestionType = QuestionType.Judge,
                TypeName = "判断题"
            };
            QuestionTypeEntity typeFill = new QuestionTypeEntity()
            {
                QuestionType = QuestionType.Fill,
                TypeName = "填空题"
            };
            Source.Add(typeChoose);
            Source.Add(typeMulti);
            Source.Add(typeJudge);
            Source.Add(typeFill);

            cmbQuestionType.ItemsSource = Source;
            cmbQuestionType.SelectedIndex = 0;
        }

        private void BtnInsert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The popup closes before validation runs, so a missing field or a parse failure
                // leaves it closed with only the message box shown.
                this.IsOpen = false;

                AnswerCardStructureEntity question = CreateNewQuestion();
                if (question != null)
                {
                    // A null result means CreateNewQuestion has already shown its own message, so
                    // no event is raised.
                    if (OnInsertQuestionClick != null)
                        OnInsertQuestionClick(question);
                }
            }
            catch (Exception ex)
            {
                // Convert calls in CreateNewQuestion throw on non-numeric text (for example an
                // empty blank count or option count), as does Substring past eleven options. Those
                // exceptions land here and are logged before a generic message is shown.
                logger.Error("BtnInsert_Click Error:" + ex.Message, ex);
                EvnevexMessageBox.ShowOk("插入题目是发生错误", Window.GetWindow(this), true);
            }
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.IsOpen = false;
        }
        /// <summary>
        /// When a field is missing or out of range, this shows a message and returns null.
        /// Otherwise it creates one AnswerCardStructureEntity whose SubQuestionList holds
        /// itemQuestionCount questions, each with the same score and with its Parent set to that
        /// node.
        /// </summary>
        private AnswerCardStructureEntity CreateNewQuestion()
        {
            if (cmbQuestionType.SelectedIndex < 0)
            {
                EvnevexMessageBox.ShowOk("请选择题型", Window.GetWindow(this), true);
                return null;
            }
            QuestionType itemQuestionType = (QuestionType)cmbQuestionType.SelectedValue;
            string questionCount = txtQuestionCount.Text;
            if (string.IsNullOrEmpty(questionCount))
            {
                EvnevexMessageBox.ShowOk("请填写题目数量", Window.GetWindow(this), true);
                return null;
            }
            int itemQuestionCount = Convert.ToInt32(questionCount);

            string itemScore = txtScoure.Text;
            if (string.IsNullOrEmpty(itemScore))
            {
                EvnevexMessageBox.ShowOk("请填写分数", Window.GetWindow(this), true);
                return null;
            }
            float fScore = Convert.ToSingle(itemScore);
            // Half a point is the lowest score accepted per question, matching the half-point
            // steps that doubleReg allows.
            if (fScore < 0.5)
            {
                EvnevexMessageBox.ShowOk("每题分数不得小于0.5分", Window.GetWindow(this), true);
                return null;
            }

            int blankCount = 0;
            //填空题
            if (itemQuestionType == QuestionType.Fill)
            {
                string strBlankCount = txtBlankCount.Text;
                blankCount = Convert.ToInt32(strBlankCount);
                if (blankCount <= 0)
                {
                    EvnevexMessageBox.ShowOk("空格数需大于0", Window.GetWindow(this), true);
                    return null;
                }
            }
            AnswerCardStructureEntity node = new AnswerCardStructureEntity();
            node.QuestionType = itemQuestionType;
            node.Name = QuestionTypeEnumHelper.GetTypeName(itemQuestionType);

            // This is parsed for every question type, including judge and fill questions that
            // ignore it, so the option count text must always be a number.
            int optionCount = Convert.ToInt32(cmbOptionCount.Text);
            // Running total of the question scores, stored as the node's score: e.g. 4 questions
            // at 2.5 points give 10.
            float itemScore1 = 0.0f;
            //插入题目
            for (int i = 0; i < itemQuestionCount; i++)
            {
                AnswerCardQuestionEntity question = new AnswerCardQuestionEntity()
                {
                    QuestionType = itemQuestionType,
                    Score = fScore,
                    Parent = node
                };

                node.SubQuestionList.Add(question);
                itemScore1 += fScore;
                //判断题
                if (itemQuestionType == QuestionType.Judge)
                {
                    // Judge questions always get two fixed options, Index 1 for the correct answer
                    // and Index 0 for the wrong one, whatever optionCount says.
                    QuestionOptionEntity optionA = new QuestionOptionEntity(QuestionType.Judge)
                    {
                        Index = 1,
                        Content = "正确"
                    };
                    question.OptionList.Add(optionA);

                    QuestionOptionEntity optionB = new QuestionOptionEntity(QuestionType.Judge)
                    {
                        Index = 0,
                        Content = "错误"
                    };
                    question.OptionList.Add(optionB);
                }
                //单选题 多选题
                else if (itemQuestionType == QuestionType.Choose || itemQuestionType == QuestionType.MultiChoose)
                {
                    // Option j is labelled with letter j of optionHead: e.g. optionCount 4 gives
                    // A, B, C and D at indexes 0 to 3.
                    for (int j = 0; j < optionCount; j++)
                    {
                        QuestionOptionEntity option = new QuestionOptionEntity(itemQuestionType)
                        {
                            Index = j,
                            Content = optionHead.Substring(j, 1)
                        };
                        question.OptionList.Add(option);
                    }
                }
                //填空
                else if (itemQuestionType == QuestionType.Fill)
                {
                    // Each blank becomes an option with empty content, indexed from 0 to
                    // blankCount - 1.
                    for (int j = 0; j < blankCount; j++)
                    {
                        QuestionOptionEntity option = new QuestionOptionEntity(itemQuestionType)
                        {
                            Index = j,
                            Content = ""
                        };
                        question.OptionList.Add(option);
                    }
                }
            }
            node.Score = itemScore1;
            return node;
        }

        /// <summary>
        /// Shows the option-count panel for single and multiple choice, the blank-count panel for
        /// fill, and neither for judge. A null or non-QuestionType value leaves the panels as they
        /// are.
        /// </summary>
        private void CmbQuestionType_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (cmbQuestionType.SelectedValue != null)
            {
                if (cmbQuestionType.SelectedValue is QuestionType)
                {
                    QuestionType questionType = (QuestionType)cmbQuestionType.SelectedValue;
                    //单选题 多选题
                    if (questionType == QuestionType.Choose || questionType == QuestionType.MultiChoose)
                    {
                        spChooseOption.Visibility = System.Windows.Visibility.Visible;
                        spBlankCount.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    //判断题
                    else if (questionType == QuestionType.Judge)
                    {
                        spChooseOption.Visibility = System.Windows.Visibility.Collapsed;
                        spBlankCount.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    //填空题
                    else if (questionType == QuestionType.Fill)
                    {
                        spChooseOption.Visibility = System.Windows.Visibility.Collapsed;
                        spBlankCount.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Empty text is allowed so the user can clear the box, but any non-digit text or a lone
        /// '0' is replaced by '1'. That assignment raises this handler once more, and it then stops
        /// because '1' matches.
        /// </summary>
        private void TxtQuestionCount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox txtQuestionCount = sender as TextBox;
                string questionCount = txtQuestionCount.Text;
                if (string.IsNullOrEmpty(questionCount))
                    return;
                //不匹配时 重置文本
                if (!numReg.IsMatch(questionCount) || questionCount == "0")
                    txtQuestionCount.Text = "1";
            }
            catch (Exception ex)
            {
                logger.Error("TxtQuestionCount_TextChanged Error:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// Same reset pattern as the count box, using doubleReg: e.g. '3.7' becomes '1' while '3.5'
        /// stays.
        /// </summary>
        private void TxtScoure_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox txtScoure = sender as TextBox;
                string strScoure = txtScoure.Text;
                if (string.IsNullOrEmpty(strScoure))
                    return;
                //不匹配时 重置文本
                if (!doubleReg.IsMatch(strScoure))
                    txtScoure.Text = "1";
            }
            catch (Exception ex)
            {
                logger.Error("TxtScoure_TextChanged Error:" + ex.Message, ex);
            }
        }
    }
}
