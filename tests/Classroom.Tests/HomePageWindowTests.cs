/*
 * Checks that ClassroomWindowHelper.SetQuestionInfo turns a fetched question reply into a
 * QuestionInfoEntity. It copies the question type, reads flagShowAnswer 1 as true, and parses the
 * option list from JSON, marking as right each option whose index appears in the answer.
 */
using jaltatro.Entity.Question;
using LorvoTix;
using System.Collections.Generic;
using Xunit;

namespace Classroom.Tests
{
    /// <summary>
    /// 005 HomePageWindow: the question the answering window is shown again with (shared with AssistantWindow).
    /// </summary>
    public class HomePageWindowTests
    {
        [Fact]
        public void QuestionFetchedAgainMarksItsRightOptions()
        {
            var entity = new QuestionRepEntity
            {
                code = 1,
                data = new QuestionData
                {
                    answerTime = 60,
                    flagShowAnswer = 1,
                    questionsetQuestionVos = new List<Questionsetquestionvo>
                    {
                        new Questionsetquestionvo
                        {
                            questionType = "DUOX",
                            questionVo = new Questionvo
                            {
                                questionDetailVos = new List<Questiondetailvo>
                                {
                                    new Questiondetailvo { optionText = "[{\"index\":0,\"content\":\"A\"},{\"index\":1,\"content\":\"B\"},{\"index\":2,\"content\":\"C\"}]", answerText = "{\"answer\":[0,2]}" }
                                }
                            }
                        }
                    }
                }
            };

            QuestionInfoEntity info = ClassroomWindowHelper.SetQuestionInfo(entity, log4net.LogManager.GetLogger("test"));

            Assert.Equal("DUOX", info.questionType);
            Assert.True(info.flagShowAnswer);
            // ConvertAll keeps the option order, so the flags line up with options A, B and C.
            Assert.Equal(new[] { true, false, true }, info.optionList.ConvertAll(o => o.IsRightAnswer));
        }
    }
}
