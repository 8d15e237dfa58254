/*
 * Names three kinds of survey answer, implicitly numbered 0, 1 and 2.
 */
using System;

namespace Survey.Models
{
    public enum AnswerChoice
    {
        Single, Multiple, Open
    }
}
