// Same concept as Language.
global using ETextLanguage = Language;
