        .byte $77
