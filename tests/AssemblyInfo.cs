// The program's settings (ApplicationSettingsBase) are not thread-safe under Mono, and many tests set them:
// the test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
