// The tutorial step enum is TutorialManager.TutorialStep.
global using TutorialStep = TutorialManager.TutorialStep;
