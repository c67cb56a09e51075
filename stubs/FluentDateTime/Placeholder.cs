namespace FluentDateTime { public static class X {} }
